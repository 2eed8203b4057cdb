/*
 * Holds one registered callback, its user object, and whether its handle survives a lookup.
 */
namespace Britetec.RcpPlus.Detail {
using System;
using Britetec.RcpPlus;

public class CallbackListEntry
{
	public RcpCallback	callback;
	public Object		@object;
	public bool			keep;

	public CallbackListEntry(RcpCallback cb,
				 Object o,
				 bool k)
	{
		callback = cb;
		@object = o;
		keep = k;
	}
};
};
