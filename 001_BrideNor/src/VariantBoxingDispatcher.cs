using System;
using System.Linq;

namespace BrideNor
{
    /// <summary>
    /// Static dispatcher that converts TypeID enum values to interop type descriptors and applies the boxing visitor.
    /// This eliminates the need for switch statements in native code.
    /// </summary>
    public static class VariantBoxingDispatcher
    {
        /// <summary>
        /// Dispatch function: takes TypeID and raw data, constructs the corresponding
        /// DNCoreInteropType, applies the boxing visitor and converts the value to object/handle format.
        /// </summary>
        public static void BoxVariant(
            uint typeID,
            byte[] rawData,
            IDNCoreSession session,
            out IntPtr objectHandle,
            out IntPtr typeHandle)
        {
            // Create appropriate DNCoreInteropType instance based on TypeID
            var interopType = DNCoreInteropType.NIStdTypeFromID((NIStdType.ID)(typeID));
            
            // Create the boxing visitor
            var visitor = new DotNetCoreBoxingVisitor(session);
            
            // Set the raw data and apply the visitor
            visitor.SetRawData(rawData);
            // Visiting only decodes the raw bytes into the visitor's current value; nothing is
            // registered with the session until BoxCurrentValue runs, so these two calls must stay
            // in this order.
            interopType.AcceptVisitor(visitor);
            // Throws InvalidOperationException if the visit left no value, so the out handles are
            // never assigned from an empty decode.
            visitor.BoxCurrentValue();
            
            // Get the results from the visitor
            objectHandle = visitor.GetObjectHandle();
            typeHandle = visitor.GetTypeHandle();
        }
        
        /// <summary>
        /// Overload that accepts TypeID enum directly.
        /// </summary>
        public static void BoxVariant(
            NIStdType.ID typeID,
            byte[] rawData,
            IDNCoreSession session,
            out IntPtr objectHandle,
            out IntPtr typeHandle)
        {
            // The enum is widened to uint and cast back in the other overload, so both paths reach
            // the same lookup with the same value.
            BoxVariant((uint)typeID, rawData, session, out objectHandle, out typeHandle);
        }

        /// <summary>
        /// Check if a TypeID is supported for boxing.
        /// </summary>
        public static bool IsBoxingSupported(uint typeID)
        {
            try
            {
                // This list must stay in step with the types the boxing visitor decodes and with
                // GetSupportedTypesDescription; an ID outside it returns false rather than
                // throwing.
                switch ((NIStdType.ID)typeID)
                {
                    case NIStdType.ID.kBool:
                    case NIStdType.ID.kInt8:
                    case NIStdType.ID.kInt16:
                    case NIStdType.ID.kInt32:
                    case NIStdType.ID.kInt64:
                    case NIStdType.ID.kUInt8:
                    case NIStdType.ID.kUInt16:
                    case NIStdType.ID.kChar:
                    case NIStdType.ID.kUInt32:
                    case NIStdType.ID.kUInt64:
                    case NIStdType.ID.kFloat32:
                    case NIStdType.ID.kFloat64:
                    case NIStdType.ID.kString:
                    case NIStdType.ID.kArray:
                    case NIStdType.ID.kDateTime:
                        return true;
                    default:
                        return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Get a list of all supported TypeIDs with their corresponding .NET types.
        /// </summary>
        public static string GetSupportedTypesDescription()
        {
            // Kept by hand, so it has to be edited whenever the switch in IsBoxingSupported
            // changes.
            return "Supported types for boxing: Int8, UInt8, Int16, UInt16, Char, Int32, UInt32, Int64, UInt64, Float32, Float64, Bool, String, DateTime, Array. Complex types not yet supported.";
        }
    }
}
