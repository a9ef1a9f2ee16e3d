// Stand-in of System.Security.Principal.SecurityIdentifier, whose framework type throws on this machine: a SID in its binary
// and its "S-1-..." form.
using System.Linq;
using System.Text;

namespace System.Security.Principal
{
    /// <summary>
    /// Converts a SID between bytes and its "S-..." string; unlike the framework class, the
    /// constructor accepts any revision and any sub-authority count without checking them.
    /// </summary>
    public class SecurityIdentifier
    {
        public SecurityIdentifier(byte[] binaryForm, int offset)
        {
            int count = binaryForm[offset + 1];
            long authority = 0;
            for (int i = 2; i < 8; i++)
                authority = (authority << 8) | binaryForm[offset + i];
            var sb = new StringBuilder("S-" + binaryForm[offset] + "-" + authority);
            for (int i = 0; i < count; i++)
                sb.Append("-" + BitConverter.ToUInt32(binaryForm, offset + 8 + 4 * i));
            Value = sb.ToString();
        }

        public string Value { get; private set; }

        public override string ToString()
        {
            return Value;
        }

        /// <summary>The binary form of a SID given as "S-1-...".</summary>
        public static byte[] ToBinary(string sid)
        {
            var parts = sid.Split('-').Skip(1).ToArray();
            var subs = parts.Skip(2).Select(uint.Parse).ToArray();
            var bytes = new byte[8 + 4 * subs.Length];
            bytes[0] = byte.Parse(parts[0]);
            bytes[1] = (byte)subs.Length;
            long authority = long.Parse(parts[1]);
            for (int i = 7; i >= 2; i--, authority >>= 8)
                bytes[i] = (byte)(authority & 0xFF);
            for (int i = 0; i < subs.Length; i++)
                BitConverter.GetBytes(subs[i]).CopyTo(bytes, 8 + 4 * i);
            return bytes;
        }
    }
}
