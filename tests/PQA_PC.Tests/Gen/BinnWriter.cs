using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Encodes one binn object (type 0xE2, big-endian) as the meter writes its .bif and event records:
/// <c>new BinnWriter().Add("key", value)...ToArray()</c>. The C# type of the value picks the binn type:
/// int → int32 0x61, uint → uint32 0x60, ushort → uint16 0x40, byte → uint8 0x20, float → float32 0x62,
/// bool → true 0x01 / false 0x02, string → 0xA0 (zero-terminated), BinnWriter → nested object.
/// </summary>
public class BinnWriter
{
    readonly List<byte[]> _items = new List<byte[]>();

    public BinnWriter Add(string key, int value) => Put(key, Be(0x61, (uint)value, 4));
    public BinnWriter Add(string key, uint value) => Put(key, Be(0x60, value, 4));
    public BinnWriter Add(string key, ushort value) => Put(key, Be(0x40, value, 2));
    public BinnWriter Add(string key, byte value) => Put(key, new byte[] { 0x20, value });
    public BinnWriter Add(string key, float value) => Put(key, Be(0x62, BitConverter.ToUInt32(BitConverter.GetBytes(value), 0), 4));
    public BinnWriter Add(string key, bool value) => Put(key, new byte[] { (byte)(value ? 0x01 : 0x02) });
    public BinnWriter Add(string key, BinnWriter value) => Put(key, value.ToArray());

    public BinnWriter Add(string key, string value)
    {
        byte[] s = Encoding.UTF8.GetBytes(value);
        return Put(key, new byte[] { 0xA0 }.Concat(Size(s.Length)).Concat(s).Concat(new byte[] { 0 }).ToArray());
    }

    /// <summary>The object: type, total size (header included), item count, then the key/value pairs.</summary>
    public byte[] ToArray()
    {
        byte[] body = _items.SelectMany(i => i).ToArray();
        byte[] count = Size(_items.Count);
        int size = 1 + 1 + count.Length + body.Length;
        if (size > 127) size += 3;
        return new byte[] { 0xE2 }.Concat(Size(size)).Concat(count).Concat(body).ToArray();
    }

    // an item: key length, key, then the value with its type byte
    BinnWriter Put(string key, byte[] value)
    {
        byte[] k = Encoding.UTF8.GetBytes(key);
        if (k.Length > 255) throw new ArgumentException("binn keys are at most 255 bytes", nameof(key));
        _items.Add(new[] { (byte)k.Length }.Concat(k).Concat(value).ToArray());
        return this;
    }

    // sizes and counts: one byte below 128, else four bytes big-endian with the top bit set
    static byte[] Size(int n) => n < 128 ? new[] { (byte)n } : Be(null, (uint)n | 0x80000000u, 4);

    static byte[] Be(byte? type, uint v, int n)
    {
        int o = type.HasValue ? 1 : 0;
        var b = new byte[n + o];
        if (type.HasValue) b[0] = type.Value;
        for (int i = n - 1; i >= 0; i--, v >>= 8) b[o + i] = (byte)v;
        return b;
    }
}
