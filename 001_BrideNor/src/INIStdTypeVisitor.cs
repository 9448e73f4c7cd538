/*
 * Visitor over the NIStdType descriptors: each concrete descriptor's AcceptVisitor calls the
 * overload for its own class, so an implementation handles each kind in its own overload.
 * NIStdStruct_t has no overload and throws from AcceptVisitor instead, and all custom types share
 * the single NICustomType overload.
 */
namespace BrideNor
{
    public interface INIStdTypeVisitor
    {
        void Visit(NIStdVoid_t stdVoidT);
        void Visit(NIStdInt8_t stdInt8T);
        void Visit(NIStdUInt8_t stdUInt8T);
        void Visit(NIStdInt16_t stdInt16T);
        void Visit(NIStdUInt16_t stdUInt16T);
        void Visit(NIStdChar_t stdCharT);
        void Visit(NIStdInt32_t stdInt32T);
        void Visit(NIStdUInt32_t stdUInt32T);
        void Visit(NIStdInt64_t stdInt64T);
        void Visit(NIStdUInt64_t stdUInt64T);
        void Visit(NIStdFloat32_t stdFloat32T);
        void Visit(NIStdFloat64_t stdFloat64T);
        void Visit(NIStdBool_t stdBoolT);
        void Visit(NIStdIntPtr_t stdIntPtrT);
        void Visit(NIStdString_t stdStringT);
        void Visit(NIStdDateTime_t stdDateTimeT);
        void Visit(NIStdArray_t stdArrayT);
        void Visit(NIStdCluster_t stdClusterT);
        void Visit(NICustomType customType);
    }
}
