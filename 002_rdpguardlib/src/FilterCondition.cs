/*
 * Holds one condition value as a type tag plus an untyped union: ValueType names the field of
 * Value that is meaningful, and the union itself records nothing. Every union field starts at
 * offset zero, so writing one overwrites the low bytes of all the others.
 */
using System;
using System.Runtime.InteropServices;

public partial struct FilterCondition
{
    [StructLayout(LayoutKind.Explicit)]
    public partial struct ValueUnion
    {
        /// <summary>
        /// The union is as wide as a pointer, 8 bytes in a 64-bit process. Reading a narrower field
        /// after a wider write gives its low bytes: UIntValue 0x12345678 read as ByteValue is 0x78
        /// on little-endian hardware.
        /// </summary>
        [FieldOffset(0)]
        public byte ByteValue;

        [FieldOffset(0)]
        public ushort UShortValue;

        [FieldOffset(0)]
        public uint UIntValue;

        [FieldOffset(0)]
        public IntPtr IntPtrValue;

        [FieldOffset(0)]
        public sbyte SByteValue;

        [FieldOffset(0)]
        public short ShortValue;

        [FieldOffset(0)]
        public int IntValue;

        [FieldOffset(0)]
        public IntPtr HandlePtrValue;

        [FieldOffset(0)]
        public float FloatValue;

        [FieldOffset(0)]
        public nint PtrValue1;

        [FieldOffset(0)]
        public nint PtrValue2;

        [FieldOffset(0)]
        public nint PtrValue3;

        [FieldOffset(0)]
        public nint PtrValue4;

        [FieldOffset(0)]
        public nint PtrValue5;

        [FieldOffset(0)]
        public nint PtrValue6;

        [FieldOffset(0)]
        public nint PtrValue7;

        [FieldOffset(0)]
        public nint PtrValue8;

        [FieldOffset(0)]
        public nint PtrValue9;

        [FieldOffset(0)]
        public nint PtrValue10;

        [FieldOffset(0)]
        public nint PtrValue11;

        [FieldOffset(0)]
        public nint PtrValue12;
    }

    /// <summary>
    /// Callers must set this to match the field they wrote.
    /// </summary>
    public StatusCode ValueType;

    public ValueUnion Value;
}
