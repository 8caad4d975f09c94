/*
 * Parses an OSC 1.0 datagram in place and exposes its address, type tags and arguments without
 * copying. TryParse checks 4-byte alignment, finds the NUL-terminated address and the optional
 * comma-led tag string, then walks every argument once with ArgSize so the stored offsets are
 * known to fit the datagram. The accessors find the nth argument by walking the earlier ones again
 * through ArgOffset, then read big-endian values and convert between numeric tags. The struct
 * stores only offsets into the caller's array, so reusing that array changes what every copy of
 * the message reads.
 */
using System;
using System.Buffers.Binary;
using System.Text;

namespace EyeTracking.OSC;

/// <summary>
/// A parsed OSC 1.0 message backed by a caller-owned byte buffer.
/// Accessors read values in place with no allocations, so a message is only
/// valid while its buffer isn't overwritten, see <see cref="OSCReceiver"/>.
/// </summary>
public readonly struct OSCMessage
{
    /// <summary>
    /// The array is shared, not copied; every offset below indexes into it, and _end is one past
    /// the last byte of the datagram.
    /// </summary>
    private readonly byte[] _buffer;
    private readonly int _addressOffset;
    private readonly int _addressLength;
    private readonly int _tagsOffset;
    private readonly int _tagsLength;
    private readonly int _argsOffset;
    private readonly int _end;

    private OSCMessage(byte[] buffer, int addressOffset, int addressLength, int tagsOffset, int tagsLength,
        int argsOffset, int end)
    {
        _buffer = buffer;
        _addressOffset = addressOffset;
        _addressLength = addressLength;
        _tagsOffset = tagsOffset;
        _tagsLength = tagsLength;
        _argsOffset = argsOffset;
        _end = end;
    }

    /// <summary>The OSC address without the type tag string, e.g. "/avatar/change". View is only valid while the source buffer isn't overwritten.</summary>
    public ReadOnlySpan<byte> Address => new(_buffer, _addressOffset, _addressLength);

    /// <summary>The raw type tag string without the leading comma, e.g. "if" for an int followed by a float. View is only valid while the source buffer isn't overwritten.</summary>
    public ReadOnlySpan<byte> TypeTags => new(_buffer, _tagsOffset, _tagsLength);

    /// <summary>Number of arguments.</summary>
    public int ArgumentCount => _tagsLength;

    /// <summary>Type tag of the nth argument, or '\0' when out of range.</summary>
    public char GetTypeTag(int index)
    {
        // The uint cast folds a negative index into the range check, so -1 becomes a huge value
        // and yields '\0'.
        return (uint)index < (uint)_tagsLength ? (char)_buffer[_tagsOffset + index] : '\0';
    }

    /// <summary>True when the address equals ASCII <paramref name="address"/>. No allocation.</summary>
    public bool AddressEquals(string address)
    {
        // Each UTF-16 char is compared with one buffer byte, so a non-ASCII char never matches;
        // the length test comes first because the address span holds no terminator.
        if (address.Length != _addressLength)
        {
            return false;
        }

        for (int i = 0; i < address.Length; i++)
        {
            if (_buffer[_addressOffset + i] != address[i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Argument as a float, converting int32 and float64. False on a type mismatch.</summary>
    public bool TryGetFloat(int index, out float value)
    {
        // ArgOffset returns -1 for an index out of range, which maps to '\0' and the default
        // branch; the tag is read only after that check, so the index stays inside the tag string.
        int pos = ArgOffset(index);
        switch (pos >= 0 ? (char)_buffer[_tagsOffset + index] : '\0')
        {
            case 'f':
                value = BinaryPrimitives.ReadSingleBigEndian(At(pos, 4));
                return true;
            case 'i':
                // An int widens to float, so values past 2^24 lose low bits, e.g. 16777217 reads
                // as 16777216.
                value = BinaryPrimitives.ReadInt32BigEndian(At(pos, 4));
                return true;
            case 'd':
                value = (float)BinaryPrimitives.ReadDoubleBigEndian(At(pos, 8));
                return true;
            case 'T':
                // The data-free T and F tags read as 1 and 0.
                value = 1f;
                return true;
            case 'F':
                value = 0f;
                return true;
            default:
                value = 0f;
                return false;
        }
    }

    /// <summary>Argument as an int, converting float32 (truncating toward zero) and int64 (truncating). False on a type mismatch.</summary>
    public bool TryGetInt(int index, out int value)
    {
        int pos = ArgOffset(index);
        switch (pos >= 0 ? (char)_buffer[_tagsOffset + index] : '\0')
        {
            case 'i':
                value = BinaryPrimitives.ReadInt32BigEndian(At(pos, 4));
                return true;
            case 'f':
                // The cast truncates toward zero, so 2.9f gives 2 and -2.9f gives -2.
                value = (int)BinaryPrimitives.ReadSingleBigEndian(At(pos, 4));
                return true;
            case 'h':
                // Only the low 32 bits survive, so an int64 of 4294967297 yields 1.
                value = (int)BinaryPrimitives.ReadInt64BigEndian(At(pos, 8));
                return true;
            case 'T':
                value = 1;
                return true;
            case 'F':
                value = 0;
                return true;
            default:
                value = 0;
                return false;
        }
    }

    /// <summary>Argument as a bool, converting int32 and float32 (nonzero is true). False on a type mismatch.</summary>
    public bool TryGetBool(int index, out bool value)
    {
        int pos = ArgOffset(index);
        switch (pos >= 0 ? (char)_buffer[_tagsOffset + index] : '\0')
        {
            case 'T':
                value = true;
                return true;
            case 'F':
                value = false;
                return true;
            case 'i':
                // Any nonzero value counts as true.
                value = BinaryPrimitives.ReadInt32BigEndian(At(pos, 4)) != 0;
                return true;
            case 'f':
                value = BinaryPrimitives.ReadSingleBigEndian(At(pos, 4)) != 0f;
                return true;
            default:
                value = false;
                return false;
        }
    }

    /// <summary>Argument as a double, converting float32 and int32. False on a type mismatch.</summary>
    public bool TryGetDouble(int index, out double value)
    {
        int pos = ArgOffset(index);
        switch (pos >= 0 ? (char)_buffer[_tagsOffset + index] : '\0')
        {
            case 'd':
                value = BinaryPrimitives.ReadDoubleBigEndian(At(pos, 8));
                return true;
            case 'f':
                value = BinaryPrimitives.ReadSingleBigEndian(At(pos, 4));
                return true;
            case 'i':
                value = BinaryPrimitives.ReadInt32BigEndian(At(pos, 4));
                return true;
            default:
                value = 0;
                return false;
        }
    }

    /// <summary>Argument as a long, reading int64 and timetag and widening int32. False on a type mismatch.</summary>
    public bool TryGetLong(int index, out long value)
    {
        int pos = ArgOffset(index);
        switch (pos >= 0 ? (char)_buffer[_tagsOffset + index] : '\0')
        {
            case 'h':
            case 't':
                // A time tag has the same 8-byte big-endian layout as h, so its raw 64 bits come
                // back as a signed long.
                value = BinaryPrimitives.ReadInt64BigEndian(At(pos, 8));
                return true;
            case 'i':
                value = BinaryPrimitives.ReadInt32BigEndian(At(pos, 4));
                return true;
            default:
                value = 0;
                return false;
        }
    }

    /// <summary>
    /// Raw bytes of an s or S argument, without the NUL or padding, as a view into
    /// the buffer (decode with Encoding.UTF8.GetString). False on a type mismatch.
    /// </summary>
    public bool TryGetString(int index, out ReadOnlySpan<byte> value)
    {
        int pos = ArgOffset(index);
        char tag = pos >= 0 ? (char)_buffer[_tagsOffset + index] : '\0';
        if (tag != 's' && tag != 'S')
        {
            value = default;
            return false;
        }

        // TryParse already found this NUL when it sized the argument, so for a parsed message the
        // search finds it again.
        int nul = Array.IndexOf(_buffer, (byte)0, pos, _end - pos);
        value = new ReadOnlySpan<byte>(_buffer, pos, nul - pos);
        return true;
    }

    /// <summary>The nth argument as a blob (the bytes of a 'b' argument). View is only valid while the buffer isn't overwritten. False on a type mismatch.</summary>
    public bool TryGetBlob(int index, out ReadOnlySpan<byte> value)
    {
        int pos = ArgOffset(index);
        if (pos < 0 || _buffer[_tagsOffset + index] != 'b')
        {
            value = default;
            return false;
        }

        // The first 4 bytes hold the blob length; the data follows, and the view leaves out the
        // padding that ArgSize counted.
        value = new ReadOnlySpan<byte>(_buffer, pos + 4, BinaryPrimitives.ReadInt32BigEndian(At(pos, 4)));
        return true;
    }

    /// <summary>Value form of <see cref="TryGetFloat"/>. Returns 0 on a type mismatch.</summary>
    public float GetFloat(int index = 0) => TryGetFloat(index, out float v) ? v : 0f;

    /// <summary>Value form of <see cref="TryGetInt"/>. Returns 0 on a type mismatch.</summary>
    public int GetInt(int index = 0) => TryGetInt(index, out int v) ? v : 0;

    /// <summary>Value form of <see cref="TryGetBool"/>. Returns false on a type mismatch.</summary>
    public bool GetBool(int index = 0) => TryGetBool(index, out bool v) && v;

    /// <summary>Value form of <see cref="TryGetDouble"/>. Returns 0 on a type mismatch.</summary>
    public double GetDouble(int index = 0) => TryGetDouble(index, out double v) ? v : 0;

    /// <summary>Value form of <see cref="TryGetLong"/>. Returns 0 on a type mismatch.</summary>
    public long GetLong(int index = 0) => TryGetLong(index, out long v) ? v : 0;

    /// <summary>
    /// Value form of <see cref="TryGetString"/>, returning the string bytes.
    /// Returns an empty span on a type mismatch.
    /// </summary>
    public ReadOnlySpan<byte> GetString(int index = 0) => TryGetString(index, out ReadOnlySpan<byte> v) ? v : default;

    /// <summary>
    /// Value form of <see cref="TryGetBlob"/>, stored bytes in a view into source buffer.
    /// Returns an empty span on a type mismatch.
    /// </summary>
    public ReadOnlySpan<byte> GetBlob(int index = 0) => TryGetBlob(index, out ReadOnlySpan<byte> v) ? v : default;

    /// <summary>Validates and indexes a datagram held in buffer[offset .. offset + length-1]. The parsed message views into that array without copying.</summary>
    public static bool TryParse(byte[] buffer, int offset, int length, out OSCMessage message)
    {
        // message is left default on every failure path.
        message = default;
        int end = offset + length;

        // A datagram must be at least 4 bytes long, a multiple of 4 (the & 3 test) and must start
        // with '/'.
        if (length < 4 || (length & 3) != 0 || buffer[offset] != '/')
        {
            return false;
        }

        // The first NUL in the datagram ends the address.
        int nul = Array.IndexOf(buffer, (byte)0, offset, length);
        if (nul < 0)
        {
            return false;
        }

        int addressLength = nul - offset;
        // The address and its NUL are padded to 4 bytes, e.g. "/a/b" is 4 chars, Pad4(5) = 8, so
        // the tags start 8 bytes in.
        int pos = offset + Pad4(addressLength + 1);

        // Type tags are optional per the spec, a bare address means no arguments.
        int tagsOffset = pos;
        int tagsLength = 0;
        int argsOffset = pos;
        // pos equals end when the datagram is only an address, and then there are no tags.
        if (pos < end && buffer[pos] == ',')
        {
            int tagsNul = Array.IndexOf(buffer, (byte)0, pos, end - pos);
            if (tagsNul < 0)
            {
                return false;
            }

            tagsOffset = pos + 1;
            // tagsLength excludes the comma, so ",if" gives 2 tags.
            tagsLength = tagsNul - tagsOffset;
            // The comma, tags and NUL are padded as one string, e.g. ",if" plus NUL is Pad4(4) = 4
            // bytes.
            argsOffset = pos + Pad4(tagsNul - pos + 1);
        }

        if (argsOffset > end)
        {
            return false;
        }

        // Walk the arguments once up front to validate lengths, so later
        // accessors can index without bounds checks.
        int argPos = argsOffset;
        for (int i = 0; i < tagsLength; i++)
        {
            // ArgSize returns -1 for an unknown tag or a bad string or blob length, and the sum
            // check rejects an argument that would run past end.
            int size = ArgSize(buffer, buffer[tagsOffset + i], argPos, end);
            if (size < 0 || argPos + size > end)
            {
                return false;
            }

            argPos += size;
        }

        message = new OSCMessage(buffer, offset, addressLength, tagsOffset, tagsLength, argsOffset, end);
        return true;
    }

    // Byte size of one argument with the given type tag, -1 on a malformed length.
    private static int ArgSize(byte[] buffer, byte tag, int pos, int end)
    {
        switch ((char)tag)
        {
            case 'i' or 'f' or 'c' or 'r' or 'm':
                return 4;
            case 'h' or 'd' or 't':
                return 8;
            case 'T' or 'F' or 'N' or 'I' or '[' or ']':
                return 0;
            // A string takes its bytes, its NUL and its padding, e.g. "abc" is Pad4(4) = 4 bytes
            // and "abcd" is Pad4(5) = 8.
            case 's' or 'S':
                if (pos >= end)
                {
                    return -1;
                }

                int nul = Array.IndexOf(buffer, (byte)0, pos, end - pos);
                return nul >= 0 ? Pad4(nul - pos + 1) : -1;
            case 'b':
                if (pos + 4 > end)
                {
                    return -1;
                }

                int blobLength = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(buffer, pos, 4));
                // The length must be non-negative and fit after the 4-byte prefix; the size
                // returned covers the prefix and the padded data.
                return blobLength >= 0 && blobLength <= end - pos - 4 ? 4 + Pad4(blobLength) : -1;
            default:
                return -1;
        }
    }

    /// <summary>
    /// Walks all preceding arguments on every call, so the cost grows with index; TryParse accepted
    /// every tag, so no size here is -1.
    /// </summary>
    private int ArgOffset(int index)
    {
        if ((uint)index >= (uint)_tagsLength)
        {
            return -1;
        }

        int pos = _argsOffset;
        for (int i = 0; i < index; i++)
        {
            pos += ArgSize(_buffer, _buffer[_tagsOffset + i], pos, _end);
        }

        return pos;
    }

    private ReadOnlySpan<byte> At(int pos, int length) => new(_buffer, pos, length);

    /// <summary>
    /// Rounds up to the next multiple of 4: Pad4(5) = 8, Pad4(8) = 8, Pad4(0) = 0.
    /// </summary>
    internal static int Pad4(int n) => (n + 3) & ~3;
}
