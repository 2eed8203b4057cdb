/*
 * Enumerations of protocol constants: message actions, channel selections, connect flags and error
 * codes.
 */
namespace Britetec.RcpPlus
{
	using System;

	public enum Action
	{
		ClientError = 0xff,
		Error = 3,
		Reply = 1,
		Request = 0,
		Message = 2,
	};

	public enum ConnectChannels
	{
		/// <summary>
		/// AvChannels is VideoChannel | AudioChannel, that is 1 | 2 = 3.
		/// </summary>
		AvChannels = 3,
		DataChannel = 4,
		AudioChannel = 2,
		VideoChannel = 1
	};

	public enum ConnectFlags
	{
		/// <summary>
		/// Each value is a single separate bit, so the flags can be combined with |.
		/// </summary>
		FlagForceUnicast = 32, // 0x00000020,
		FlagHdd = 16, // 0x00000010,
		FlagTcp = 8, // 0x00000008,
		FlagMpeg2 = 4, // 0x00000004,
		FlagMpeg4 = 2, // 0x00000002,
		FlagSubstitute = 1, // 0x00000001,
	};

	public enum ErrorCodes
	{
		Success			= 0,
	};
}
