// Stand-in of System.Data.Linq.Binary (.NET Framework): OData 7.8.1 names the type among its primitive types.
namespace System.Data.Linq
{
    public sealed class Binary
    {
        private readonly byte[] _bytes;

        public Binary(byte[] value)
        {
            _bytes = value == null ? new byte[0] : (byte[])value.Clone();
        }

        public byte[] ToArray()
        {
            return (byte[])_bytes.Clone();
        }
    }
}
