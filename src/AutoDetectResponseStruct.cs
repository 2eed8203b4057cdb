/*
 * Holds the fields of one auto-detect response. Unmarshal fills them from an RcpInputStream in
 * declaration order: two 32-bit values, eight single bytes, three 32-bit values, then four bytes.
 */
namespace Britetec.RcpPlus
{
	using Britetec.RcpPlus;

	public class AutoDetectResponseStruct {
		public uint magic;
		public uint seq;
		public byte hw1;
		public byte hw2;
		public byte hw3;
		public byte hw4;
		public byte hw5;
		public byte hw6;
		public byte version;
		public byte hardwareType;
		public uint ip;
		public uint subnet;
		public uint gateway;
		public byte flavor;
		public byte connections;
		public byte reserved1;
		public byte reserved2;

		/// <summary>
		/// Each read must follow the wire layout exactly, because moving one call shifts every
		/// value read after it.
		/// </summary>
		public void Unmarshal(RcpInputStream s) {
			magic = s.readULong();
			seq = s.readULong();
			hw1 = s.readOctet();
			hw2 = s.readOctet();
			hw3 = s.readOctet();
			hw4 = s.readOctet();
			hw5 = s.readOctet();
			hw6 = s.readOctet();
			version = s.readOctet();
			hardwareType = s.readOctet();
			ip = s.readULong();
			subnet = s.readULong();
			gateway = s.readULong();
			flavor = s.readOctet();
			connections = s.readOctet();
			reserved1 = s.readOctet();
			reserved2 = s.readOctet();
		}
	};
}
