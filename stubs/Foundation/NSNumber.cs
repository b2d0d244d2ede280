// Stand-in for Foundation's NSNumber and NSData.
namespace Foundation
{
    public class NSNumber : NSObject
    {
        readonly long value;

        NSNumber(long value, bool isBoolean = false)
        {
            this.value = value;
            IsBoolean = isBoolean;
        }

        internal bool IsBoolean { get; }

        public int Int32Value => (int)value;

        public bool BoolValue => value != 0;

        public static NSNumber FromInt32(int value) => new NSNumber(value);

        public static NSNumber FromInt64(long value) => new NSNumber(value);

        public static NSNumber FromBoolean(bool value) => new NSNumber(value ? 1 : 0, true);

        public override string ToString() => value.ToString();

        public override bool Equals(object obj) => obj is NSNumber && obj.ToString() == ToString();

        public override int GetHashCode() => value.GetHashCode();
    }

    public enum NSStringEncoding
    {
        UTF8 = 4
    }

    public class NSData : NSObject
    {
        public NSData(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }

        public static NSData FromString(string value) => new NSData(System.Text.Encoding.UTF8.GetBytes(value));

        /// <summary>
        /// Decodes the bytes as UTF-8, while Foundation's NSData description shows them in
        /// hexadecimal.
        /// </summary>
        public override string ToString() => System.Text.Encoding.UTF8.GetString(Bytes);
    }
}
