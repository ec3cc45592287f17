/*
 * Builds and parses the BER tag-length-value elements of SNMP messages. Each encoding method
 * returns one complete element, and callers nest elements by passing encoded children as parts of
 * Encode. Decoding works on positions: Read and Children return Tlv values pointing into the
 * caller's buffer, one nesting level at a time, and ToInt, ToBytes and ToOid turn a Tlv into a
 * value. Malformed or truncated input surfaces as FormatException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Jalrovik.CSharp.Common.Services
{
    /// <summary>
    /// The BER encoding of SNMP messages, kept to what the discovery requests need.
    /// </summary>
    internal static class Ber
    {
        public const byte Integer = 0x02;
        public const byte OctetString = 0x04;
        public const byte Null = 0x05;
        public const byte ObjectIdentifier = 0x06;
        public const byte Sequence = 0x30;
        public const byte GetRequest = 0xA0;
        public const byte Response = 0xA2;
        public const byte Report = 0xA8;

        /// <summary>A decoded element: its tag, where its content starts and how long it is.</summary>
        public struct Tlv
        {
            public byte Tag;
            /// <summary>
            /// Offset indexes the first content byte in the buffer, past the tag and length bytes;
            /// Length counts content bytes only.
            /// </summary>
            public int Offset;
            public int Length;

            /// <summary>
            /// Index just past the content, which is where the next sibling starts; Children steps
            /// through siblings with it.
            /// </summary>
            public int End
            {
                get { return Offset + Length; }
            }
        }

        #region Encoding
        /// <summary>
        /// Concatenates the parts as content and prefixes the tag and a definite length; with no
        /// parts the content is empty, so Encode(Null) gives 05 00.
        /// </summary>
        public static byte[] Encode(byte tag, params byte[][] parts)
        {
            MemoryStream content = new MemoryStream();
            foreach (byte[] part in parts)
            {
                content.Write(part, 0, part.Length);
            }

            MemoryStream result = new MemoryStream();
            result.WriteByte(tag);
            long length = content.Length;
            if (length < 0x80)
            {
                result.WriteByte((byte)length);
            }
            else
            {
                // Long form: 0x80 plus the count of length bytes, then the length from its most
                // significant byte; 300 bytes of content give 82 01 2C on a little-endian machine.
                byte[] bytes = BitConverter.GetBytes((uint)length);
                int count = length > 0xFFFFFF ? 4 : length > 0xFFFF ? 3 : length > 0xFF ? 2 : 1;
                result.WriteByte((byte)(0x80 | count));
                for (int i = count - 1; i >= 0; i--)
                {
                    result.WriteByte(bytes[i]);
                }
            }
            content.WriteTo(result);
            return result.ToArray();
        }

        public static byte[] Int(long value)
        {
            List<byte> bytes = new List<byte>();
            // Prepends low bytes until what is left is only the sign extension of the leading
            // byte's top bit, giving the shortest two's complement form; 200 becomes 00 C8, -1
            // becomes FF, and 0 still gets one byte.
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));
            return Encode(Integer, bytes.ToArray());
        }

        public static byte[] Octets(byte[] value)
        {
            return Encode(OctetString, value);
        }

        public static byte[] Octets(string value)
        {
            // A null string encodes as an empty octet string.
            return Encode(OctetString, Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        public static byte[] Oid(string dotted)
        {
            string[] arcs = dotted.Split('.');
            MemoryStream content = new MemoryStream();
            // The first two arcs share one byte, so 1.3 becomes 43 (0x2B).
            content.WriteByte((byte)(40 * int.Parse(arcs[0]) + int.Parse(arcs[1])));
            for (int i = 2; i < arcs.Length; i++)
            {
                uint arc = uint.Parse(arcs[i]);
                // Each later arc is written in base 128 with the high bit set on every byte but
                // the last; 311 becomes 82 37.
                List<byte> bytes = new List<byte> { (byte)(arc & 0x7F) };
                for (arc >>= 7; arc > 0; arc >>= 7)
                {
                    bytes.Insert(0, (byte)(0x80 | (arc & 0x7F)));
                }
                content.Write(bytes.ToArray(), 0, bytes.Count);
            }
            return Encode(ObjectIdentifier, content.ToArray());
        }
        #endregion

        #region Decoding
        /// <summary>Reads the element at pos; throws FormatException when it does not fit in the buffer.</summary>
        public static Tlv Read(byte[] buffer, int pos, int end)
        {
            if (pos + 2 > end)
                throw new FormatException("truncated element");

            Tlv tlv = new Tlv { Tag = buffer[pos] };
            int length = buffer[pos + 1];
            pos += 2;
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                // Only one to three length bytes are accepted, which caps content at 0xFFFFFF
                // bytes and rejects the indefinite form 0x80.
                if (count == 0 || count > 3 || pos + count > end)
                    throw new FormatException("bad length");
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | buffer[pos++];
                }
            }
            // Children passes its parent's end here, so a child cannot reach past its parent.
            if (pos + length > end)
                throw new FormatException("truncated element");

            tlv.Offset = pos;
            tlv.Length = length;
            return tlv;
        }

        public static List<Tlv> Children(byte[] buffer, Tlv parent)
        {
            List<Tlv> children = new List<Tlv>();
            for (int pos = parent.Offset; pos < parent.End;)
            {
                Tlv child = Read(buffer, pos, parent.End);
                children.Add(child);
                pos = child.End;
            }
            return children;
        }

        public static long ToInt(byte[] buffer, Tlv tlv)
        {
            if (tlv.Tag != Integer || tlv.Length == 0 || tlv.Length > 8)
                throw new FormatException("not an integer");

            // The cast sign-extends the first byte; FF 38 gives -1, then (-1 << 8) | 0x38 = -200.
            long value = (sbyte)buffer[tlv.Offset];
            for (int i = 1; i < tlv.Length; i++)
            {
                value = (value << 8) | buffer[tlv.Offset + i];
            }
            return value;
        }

        public static byte[] ToBytes(byte[] buffer, Tlv tlv)
        {
            byte[] bytes = new byte[tlv.Length];
            Array.Copy(buffer, tlv.Offset, bytes, 0, tlv.Length);
            return bytes;
        }

        public static string ToOid(byte[] buffer, Tlv tlv)
        {
            if (tlv.Tag != ObjectIdentifier || tlv.Length == 0)
                throw new FormatException("not an object identifier");

            StringBuilder dotted = new StringBuilder();
            // The first byte splits back into two arcs, 43 giving 1.3.
            dotted.Append(buffer[tlv.Offset] / 40).Append('.').Append(buffer[tlv.Offset] % 40);
            uint arc = 0;
            for (int i = tlv.Offset + 1; i < tlv.End; i++)
            {
                // Collects seven bits per byte and closes an arc at the first byte whose high bit
                // is clear.
                arc = (arc << 7) | (uint)(buffer[i] & 0x7F);
                if ((buffer[i] & 0x80) == 0)
                {
                    dotted.Append('.').Append(arc);
                    arc = 0;
                }
            }
            return dotted.ToString();
        }
        #endregion
    }
}
