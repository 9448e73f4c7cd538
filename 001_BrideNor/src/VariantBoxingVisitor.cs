/*
 * Turns a raw byte payload into a CLR value and then into a pair of session handles, driven by
 * whichever interop type descriptor accepts the visitor. The abstract base holds the output
 * handles and the byte buffer, and makes the five descriptors it cannot box throw
 * NotSupportedException. The concrete visitor decodes each supported descriptor from a window
 * (offset and count) into the buffer and records the value and the bytes used. Callers must call
 * SetRawData, then AcceptVisitor on a type, then BoxCurrentValue before reading the handles. Array
 * elements are decoded by re-entering the same visitor on a narrower window, and the outer state
 * is saved and restored around each element.
 */
using System;
using System.Linq;

namespace BrideNor
{
    /// <summary>
    /// Abstract base visitor for converting raw data to boxed object references using NITypes.
    /// Provides length-aware access to the underlying byte array.
    /// </summary>
    public abstract class VariantBoxingVisitor : DNCoreInteropTypeVisitor
    {
        /// <summary>
        /// Zero until BoxValue in the derived class fills it. The same holds for m_typeHandle.
        /// </summary>
        protected IntPtr m_objectHandle; // Handle to the boxed object
        protected IntPtr m_typeHandle;   // Handle to the boxed type
        /// <summary>
        /// Nullable because the derived constructor starts with no buffer. Decoders that read it
        /// through CurrentRawData throw ArgumentException when it is null.
        /// </summary>
        protected byte[]? m_rawData;      // Raw data as byte array (variable length)

        public VariantBoxingVisitor(IDNCoreSession session) : base(session) { }

        /// <summary>
        /// Get the object handle of the boxed value.
        /// </summary>
        public IntPtr GetObjectHandle() => m_objectHandle;

        /// <summary>
        /// Get the type handle of the boxed value.
        /// </summary>
        public IntPtr GetTypeHandle() => m_typeHandle;

        /// <summary>
        /// Set the raw data as byte array.
        /// </summary>
        public virtual void SetRawData(byte[] data) => m_rawData = data;

        // Abstract methods for primitive types
        public abstract override void Visit(NIStdInt8_t stdInt8T);
        /// <summary>
        /// These abstract overloads cover the same fifteen descriptors that
        /// VariantBoxingDispatcher.IsBoxingSupported accepts, so each supported ID has a decoder in
        /// every concrete subclass.
        /// </summary>
        public abstract override void Visit(NIStdUInt8_t stdUInt8T);
        public abstract override void Visit(NIStdInt16_t stdInt16T);
        public abstract override void Visit(NIStdUInt16_t stdUInt16T);
        public abstract override void Visit(NIStdChar_t stdCharT);
        public abstract override void Visit(NIStdInt32_t stdInt32T);
        public abstract override void Visit(NIStdUInt32_t stdUInt32T);
        public abstract override void Visit(NIStdInt64_t stdInt64T);
        public abstract override void Visit(NIStdUInt64_t stdUInt64T);
        public abstract override void Visit(NIStdFloat32_t stdFloat32T);
        public abstract override void Visit(NIStdFloat64_t stdFloat64T);
        public abstract override void Visit(NIStdBool_t stdBoolT);
        
        // Abstract methods for complex types
        public abstract override void Visit(NIStdString_t stdStringT);
        public abstract override void Visit(NIStdDateTime_t stdDateTimeT);
        public abstract override void Visit(NIStdArray_t stdArrayT);

        // Concrete implementations for unsupported types - throw NotSupportedException
        public override void Visit(NIStdVoid_t stdVoidT) => throw new NotSupportedException("Void types cannot be boxed");
        /// <summary>
        /// These throw from inside AcceptVisitor, so the exception reaches the caller of BoxVariant
        /// before any handle is set.
        /// </summary>
        public override void Visit(NIStdIntPtr_t stdIntPtrT) => throw new NotSupportedException("IntPtr boxing not yet implemented");
        public override void Visit(NIStdCluster_t stdClusterT) => throw new NotSupportedException("Cluster boxing not yet implemented");
        public override void Visit(DNCoreObject_t dnCoreObjT) => throw new NotSupportedException("DNCoreObject boxing not yet implemented");
        public override void Visit(DNCoreEnum_t dnCoreEnumT) => throw new NotSupportedException("Enum boxing not yet implemented");
    }

    /// <summary>
    /// Concrete visitor implementation that converts raw data to .NET-compatible object references.
    /// Handles byte array parsing for each NITypes descriptor type.
    /// </summary>
    public class DotNetCoreBoxingVisitor : VariantBoxingVisitor
    {
        private object? m_currentValue;
        private int m_bytesConsumed;
        /// <summary>
        /// Absolute start of the current window in m_rawData. It is 0 for the top-level payload and
        /// is moved to an element's position while DecodeValue runs.
        /// </summary>
        private int m_rawDataOffset;
        /// <summary>
        /// Number of bytes in the window. Every bounds check is made against this value, not
        /// against m_rawData.Length.
        /// </summary>
        private int m_rawDataCount;

        public DotNetCoreBoxingVisitor(IDNCoreSession session) : base(session) 
        { 
            // Starts with an empty window, so a fixed-size Visit made before SetRawData fails in
            // EnsureBytesAvailable because it needs more than zero bytes.
            ResetState(null, 0, 0);
        }

        /// <summary>
        /// Set the raw data as byte array (no marshaling needed).
        /// </summary>
        public override void SetRawData(byte[] data) => ResetState(data, 0, data != null ? data.Length : 0);

        /// <summary>
        /// Get the current boxed value.
        /// </summary>
        public object? GetCurrentValue() => m_currentValue;

        /// <summary>
        /// Get the number of bytes consumed by the last operation.
        /// </summary>
        public int GetBytesConsumed() => m_bytesConsumed;

        /// <summary>
        /// Box the current value into object and type handles.
        /// </summary>
        public void BoxCurrentValue()
        {
            // Null here means no Visit has succeeded since the last ResetState. None of the shown
            // decoders stores null as a value.
            if (m_currentValue == null)
            {
                throw new InvalidOperationException("No value available to box.");
            }

            BoxValue(m_currentValue);
        }

        #region Primitive Type Visitors

        public override void Visit(NIStdInt8_t stdInt8T)
        {
            // Bounds are checked relative to the window, and the read is at the absolute
            // m_rawDataOffset. Bytes past the value are ignored, but the consumed count (1 here)
            // tells CreateFlatArray where the next element starts.
            EnsureBytesAvailable(0, 1, "Int8");
            var value = (sbyte)CurrentRawData[m_rawDataOffset];
            SetCurrentValue(value, 1);
        }

        public override void Visit(NIStdUInt8_t stdUInt8T)
        {
            EnsureBytesAvailable(0, 1, "UInt8");
            var value = CurrentRawData[m_rawDataOffset];
            SetCurrentValue(value, 1);
        }

        public override void Visit(NIStdInt16_t stdInt16T)
        {
            EnsureBytesAvailable(0, 2, "Int16");
            // BitConverter reads in the machine's byte order, so the payload must have been
            // written with the same endianness.
            var value = BitConverter.ToInt16(CurrentRawData, m_rawDataOffset);
            SetCurrentValue(value, 2);
        }

        public override void Visit(NIStdUInt16_t stdUInt16T)
        {
            EnsureBytesAvailable(0, 2, "UInt16");
            var value = BitConverter.ToUInt16(CurrentRawData, m_rawDataOffset);
            SetCurrentValue(value, 2);
        }

        public override void Visit(NIStdChar_t stdCharT)
        {
            EnsureBytesAvailable(0, 2, "Char");
            // Reads one 16-bit UTF-16 code unit and casts it directly, so a surrogate half comes
            // through unpaired.
            var value = (char)BitConverter.ToUInt16(CurrentRawData, m_rawDataOffset);
            SetCurrentValue(value, 2);
        }

        public override void Visit(NIStdInt32_t stdInt32T)
        {
            EnsureBytesAvailable(0, 4, "Int32");
            var value = BitConverter.ToInt32(CurrentRawData, m_rawDataOffset);
            SetCurrentValue(value, 4);
        }

        public override void Visit(NIStdUInt32_t stdUInt32T)
        {
            EnsureBytesAvailable(0, 4, "UInt32");
            var value = BitConverter.ToUInt32(CurrentRawData, m_rawDataOffset);
            SetCurrentValue(value, 4);
        }

        public override void Visit(NIStdInt64_t stdInt64T)
        {
            EnsureBytesAvailable(0, 8, "Int64");
            var value = BitConverter.ToInt64(CurrentRawData, m_rawDataOffset);
            SetCurrentValue(value, 8);
        }

        public override void Visit(NIStdUInt64_t stdUInt64T)
        {
            EnsureBytesAvailable(0, 8, "UInt64");
            var value = BitConverter.ToUInt64(CurrentRawData, m_rawDataOffset);
            SetCurrentValue(value, 8);
        }

        public override void Visit(NIStdFloat32_t stdFloat32T)
        {
            EnsureBytesAvailable(0, 4, "Float32");
            var value = BitConverter.ToSingle(CurrentRawData, m_rawDataOffset);
            SetCurrentValue(value, 4);
        }

        public override void Visit(NIStdFloat64_t stdFloat64T)
        {
            EnsureBytesAvailable(0, 8, "Float64");
            var value = BitConverter.ToDouble(CurrentRawData, m_rawDataOffset);
            SetCurrentValue(value, 8);
        }

        public override void Visit(NIStdBool_t stdBoolT)
        {
            EnsureBytesAvailable(0, 1, "Bool");
            // Any nonzero byte is true. For example, 0x02 gives true and only 0x00 gives false.
            var value = CurrentRawData[m_rawDataOffset] != 0;
            SetCurrentValue(value, 1);
        }

        #endregion

        #region Complex Type Visitors

        public override void Visit(NIStdString_t stdStringT)
        {
            // The layout is a 4-byte length prefix followed by that many UTF-8 bytes. For example,
            // 03 00 00 00 'a' 'b' 'c' on a little-endian host gives "abc" and 7 bytes consumed.
            EnsureBytesAvailable(0, 4, "String length");
            var lengthRaw = BitConverter.ToUInt32(CurrentRawData, m_rawDataOffset);
            // Values above int.MaxValue would turn negative when cast to int, so they are rejected
            // first.
            if (lengthRaw > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(m_rawData), "String length exceeds supported range");
            }

            var length = (int)lengthRaw;
            // Checks that the 4 prefix bytes plus the string bytes fit in the window. The length
            // counts bytes, not characters.
            EnsureBytesAvailable(4, length, "String data");
            var value = System.Text.Encoding.UTF8.GetString(CurrentRawData, m_rawDataOffset + 4, length);
            SetCurrentValue(value, 4 + length);
        }

        public override void Visit(NIStdDateTime_t stdDateTimeT)
        {
            EnsureBytesAvailable(0, 8, "DateTime");
            // The eight bytes are read as DateTime ticks. The DateTime constructor throws
            // ArgumentOutOfRangeException for counts outside the DateTime range.
            var ticks = BitConverter.ToInt64(CurrentRawData, m_rawDataOffset);
            var utcValue = new DateTime(ticks, DateTimeKind.Utc);
            // The ticks are taken as UTC and then shifted to this machine's time zone, so the
            // boxed value has Kind Local.
            var localValue = utcValue.ToLocalTime();
            SetCurrentValue(localValue, 8);
        }

        public override void Visit(NIStdArray_t stdArrayT)
        {
            // Checked directly because the header reads below would otherwise fail only through
            // CurrentRawData.
            if (m_rawData == null)
            {
                throw new ArgumentException("No data for Array");
            }

            // Parse array header
            int offset = 0;
            // The header is a 2-byte element type ID, a 4-byte dimension count, then 4 bytes per
            // dimension size, followed by the element data. With one dimension of size 3, the data
            // starts at relative offset 10.
            EnsureBytesAvailable(offset, 2, "Array element type");
            var elementTypeID = BitConverter.ToUInt16(CurrentRawData, GetAbsoluteOffset(offset)); offset += 2;

            // Parse number of dimensions
            EnsureBytesAvailable(offset, 4, "Array dimension count");
            // Each dimension size is bounds-checked separately in the loop below, so a large count
            // fails when the bytes run out.
            var dimensionCount = BitConverter.ToUInt32(CurrentRawData, GetAbsoluteOffset(offset)); offset += 4;
            
            // Parse dimension sizes
            var dimensions = new uint[dimensionCount];
            for (int i = 0; i < dimensionCount; i++)
            {
                EnsureBytesAvailable(offset, 4, "Array dimension size");
                dimensions[i] = BitConverter.ToUInt32(CurrentRawData, GetAbsoluteOffset(offset));
                offset += 4;
            }

            // Calculate total elements
            uint totalElements = 1;
            // The sizes are multiplied together. With zero dimensions the product stays 1, so the
            // payload must hold exactly one element and the result is a one-element array.
            for (int i = 0; i < dimensionCount; i++)
            {
                totalElements *= dimensions[i];
            }

            // Create array with proper multi-dimensional shape
            var dataOffset = offset;
            // Everything after the header is element data, and CreateFlatArray requires the
            // elements to use exactly these bytes.
            var remainingBytes = m_rawDataCount - dataOffset;
            if (remainingBytes < 0)
            {
                throw new ArgumentException("Invalid array payload length");
            }

            // Create a flat array first for processing
            var flatArray = CreateFlatArray(
                (NIStdType.ID)elementTypeID,
                CurrentRawData,
                GetAbsoluteOffset(dataOffset),
                remainingBytes,
                totalElements);
            
            object resultArray;

            // If it's a multi-dimensional array, create proper multi-dimensional array
            if (dimensionCount > 1)
            {
                // The CLR element type comes from the flat array. GetElementClrType is only a
                // fallback.
                var dimensionInts = dimensions.Select(size => (int)size).ToArray();
                var multiDimArray = Array.CreateInstance(flatArray.GetType().GetElementType() ?? GetElementClrType((NIStdType.ID)elementTypeID), dimensionInts);
                
                // Copy elements to multi-dimensional array
                CopyFlatArrayToMultiDimensional(flatArray, multiDimArray, dimensionInts);
                resultArray = multiDimArray;
            }
            else
            {
                // Zero and one dimension both return the flat array itself. Only the one-dimension
                // case is compared against the declared size.
                if (dimensionCount == 1 && flatArray.Length != dimensions[0])
                {
                    throw new ArgumentException("Array dimension size does not match data length");
                }

                resultArray = flatArray;
            }

            // Array consumed all remaining data
            SetCurrentValue(resultArray, m_rawDataCount);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Decodes elements one after another, letting each decode report its own length, because
        /// strings vary in size. For example, three Int32 values in 12 bytes are read at offsets 0,
        /// 4 and 8, and remaining goes 12, 8, 4, 0.
        /// </summary>
        private Array CreateFlatArray(NIStdType.ID elementTypeID, byte[] arrayData, int dataOffset, int dataCount, uint totalElements)
        {
            if (totalElements > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(totalElements), "Array size exceeds supported limits");
            }

            var elementCount = (int)totalElements;
            // Creating the array first means an unsupported element type, including a nested
            // array, throws before any data is read.
            var arrayResult = Array.CreateInstance(GetElementClrType(elementTypeID), elementCount);

            // An empty array must carry no element bytes.
            if (elementCount == 0)
            {
                if (dataCount != 0)
                {
                    throw new ArgumentException("Unexpected data for empty array");
                }

                return arrayResult;
            }

            var offset = 0;
            var remaining = dataCount;

            for (int i = 0; i < elementCount; i++)
            {
                // Stops before decoding when the data has run out but elements are still expected.
                if (remaining <= 0)
                {
                    throw new ArgumentException("Insufficient data for array elements");
                }

                var element = DecodeValue(
                    elementTypeID,
                    arrayData,
                    dataOffset + offset,
                    remaining,
                    out int elementBytes);

                // A zero or oversized length would stall or overrun the offset, so it is rejected.
                if (elementBytes <= 0 || elementBytes > remaining)
                {
                    throw new ArgumentException("Invalid array element length");
                }

                arrayResult.SetValue(element, i);
                offset += elementBytes;
                remaining -= elementBytes;
            }

            // Fixed-size decoders ignore bytes past their value, so extra bytes after the last
            // element are caught here.
            if (remaining != 0)
            {
                throw new ArgumentException("Unexpected trailing data after reading array elements");
            }

            return arrayResult;
        }
        
        /// <summary>
        /// kArray, and any other ID not listed, throws, so arrays cannot hold arrays.
        /// </summary>
        private static Type GetElementClrType(NIStdType.ID elementTypeID)
        {
            return elementTypeID switch
            {
                NIStdType.ID.kInt8 => typeof(sbyte),
                NIStdType.ID.kUInt8 => typeof(byte),
                NIStdType.ID.kInt16 => typeof(short),
                NIStdType.ID.kUInt16 => typeof(ushort),
                NIStdType.ID.kChar => typeof(char),
                NIStdType.ID.kInt32 => typeof(int),
                NIStdType.ID.kUInt32 => typeof(uint),
                NIStdType.ID.kInt64 => typeof(long),
                NIStdType.ID.kUInt64 => typeof(ulong),
                NIStdType.ID.kFloat32 => typeof(float),
                NIStdType.ID.kFloat64 => typeof(double),
                NIStdType.ID.kBool => typeof(bool),
                NIStdType.ID.kString => typeof(string),
                NIStdType.ID.kDateTime => typeof(DateTime),
                _ => throw new NotSupportedException($"Array element type {elementTypeID} not supported for boxing")
            };
        }
        
        private void CopyFlatArrayToMultiDimensional(Array sourceArray, Array targetArray, int[] dimensions)
        {
            int totalElements = sourceArray.Length;
            // One index buffer is reused for every element. Each conversion overwrites all of its
            // entries.
            var indices = new int[dimensions.Length];
            
            // Iterate through all elements in the flat array
            for (int flatIndex = 0; flatIndex < totalElements; flatIndex++)
            {
                // Convert flat index to multi-dimensional indices
                ConvertFlatIndexToMultiDimensional(flatIndex, dimensions, indices);
                
                // Get value from flat array and set in multi-dimensional array
                var value = sourceArray.GetValue(flatIndex);
                targetArray.SetValue(value, indices);
            }
        }
        
        /// <summary>
        /// Uses row-major order, so the last index changes fastest. With dimensions [2,3] and
        /// flatIndex 4, i=1 gives 4%3=1 and remaining 1, and i=0 gives 1%2=1, so the indices are
        /// [1,1].
        /// </summary>
        private void ConvertFlatIndexToMultiDimensional(int flatIndex, int[] dimensions, int[] indices)
        {
            int remaining = flatIndex;
            
            // Convert from row-major order (C-style) indexing
            for (int i = dimensions.Length - 1; i >= 0; i--)
            {
                indices[i] = remaining % dimensions[i];
                remaining /= dimensions[i];
            }
        }
        
        /// <summary>
        /// Both the value and its runtime type go through the session's GetHandle. For an array,
        /// the type is the concrete array type, such as int[,].
        /// </summary>
        private void BoxValue(object value)
        {
            m_objectHandle = m_session.GetHandle(value);
            m_typeHandle = m_session.GetHandle(value.GetType());
        }

        /// <summary>
        /// This is the only writer of the decode result. The consumed count is what CreateFlatArray
        /// uses to move to the next element.
        /// </summary>
        private void SetCurrentValue(object? value, int bytesConsumed)
        {
            m_currentValue = value;
            m_bytesConsumed = bytesConsumed;
        }

        private void EnsureBytesAvailable(int relativeOffset, int bytesNeeded, string context)
        {
            // Checks against the window count. For example, a 3-byte window with an Int32 request
            // (0+4>3) throws.
            if (relativeOffset < 0 || bytesNeeded < 0 || relativeOffset + bytesNeeded > m_rawDataCount)
            {
                throw new ArgumentException($"Insufficient data for {context}");
            }
        }

        /// <summary>
        /// Resolves the buffer only when it is read, so a missing buffer throws ArgumentException
        /// instead of a NullReferenceException.
        /// </summary>
        private byte[] CurrentRawData => m_rawData ?? throw new ArgumentException("No raw data available");

        private int GetAbsoluteOffset(int relativeOffset) => m_rawDataOffset + relativeOffset;

        /// <summary>
        /// Decodes one element by running this same visitor on a window of [offset, offset+count).
        /// All five state fields are saved first because the array Visit that called
        /// CreateFlatArray still needs its own window, for instance m_rawDataCount when it records
        /// the bytes consumed.
        /// </summary>
        private object? DecodeValue(NIStdType.ID typeID, byte[] data, int offset, int count, out int bytesConsumed)
        {
            var prevData = m_rawData;
            var prevOffset = m_rawDataOffset;
            var prevCount = m_rawDataCount;
            var prevValue = m_currentValue;
            var prevConsumed = m_bytesConsumed;

            // ResetState also clears the current value and the consumed count, so the element's
            // result is read before the outer state is put back.
            ResetState(data, offset, count);
            var type = DNCoreInteropType.NIStdTypeFromID(typeID);
            type.AcceptVisitor(this);

            var decoded = m_currentValue;
            bytesConsumed = m_bytesConsumed;

            // Restoring the window alone would leave the outer value cleared, so the value and
            // count are restored separately below.
            ResetState(prevData, prevOffset, prevCount);
            m_currentValue = prevValue;
            m_bytesConsumed = prevConsumed;

            return decoded;
        }

        /// <summary>
        /// Every change of window also clears the decoded value and the consumed count, so a stale
        /// result cannot carry over into the next Visit or BoxCurrentValue.
        /// </summary>
        private void ResetState(byte[]? data, int offset, int count)
        {
            m_rawData = data;
            m_rawDataOffset = offset;
            m_rawDataCount = count;
            m_currentValue = null;
            m_bytesConsumed = 0;
        }


        #endregion
    }
}
