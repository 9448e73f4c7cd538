/*
 * Computes the byte size of, and writes, descriptors for methods, events, properties, parameters,
 * types and enums, plus event payloads, in a fixed field order through an ISolvoMexBufferWriter.
 * Each GetSerializedSize method adds up the same fields, in the same order, that its Write
 * counterpart emits, so a caller can size a buffer before writing; a size method and its writer
 * must be changed together. Type descriptors and parameter values are sized and written by handing
 * an NIStdType to a visitor. ReflectMethodParamInfo and CreateEnumInfo build ParamInfo and
 * EnumInfo from reflection data, and DeserializeMethodParams reads call arguments back into
 * objects.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;


namespace BrideNor
{    
    static class DNCoreUtils
    {
        /// <summary>
        /// Whether a property or event is static is taken from its accessors, including non-public
        /// ones, so the member counts as static if either accessor is. Any other MemberInfo throws
        /// NotSupportedException, for example a ConstructorInfo (which is not a MethodInfo) or a
        /// Type. A null member falls to the default branch and throws NullReferenceException when
        /// GetType is called.
        /// </summary>
        public static bool IsStatic(MemberInfo member)
        {
            switch (member)
            {
                case MethodInfo method:
                    return method.IsStatic;
                case PropertyInfo property:
                    return property.GetGetMethod(true)?.IsStatic == true || property.GetSetMethod(true)?.IsStatic == true;
                case FieldInfo field:
                    return field.IsStatic;
                case EventInfo event_:
                    return event_.GetAddMethod(true)?.IsStatic == true || event_.GetRemoveMethod(true)?.IsStatic == true;
                default:
                    throw new NotSupportedException("Member type '" + member.GetType().Name + "' not supported.");
            }
        }

        /// <summary>
        /// Each fixed field counts four bytes. Each string counts a four-byte length plus its UTF-8
        /// bytes, or zero when null, and each parameter adds its own descriptor size. Example:
        /// MethHelp null, MethName "Run" and no parameters give 12 + 0 + 7 = 19 bytes.
        /// </summary>
        public static uint GetSerializedSizeMethInfo(MethInfo methInfo, TypeSerializationSizeVisitor typeSizeVisitor)
        {
            uint size = 0;
            size += sizeof(uint); //Flags;
            size += sizeof(uint); //NumParams
            size += sizeof(uint); //NumOptionalParams
            size += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(methInfo.MethHelp);
            size += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(methInfo.MethName);
            foreach(var param in methInfo.ParamList)
            {
                size += GetSerializedSizeOfParamInfo(param, typeSizeVisitor);
            }
            return size;
        }

        /// <summary>
        /// Same layout and arithmetic as GetSerializedSizeMethInfo, applied to the event's help
        /// text, name and parameter list; it must stay in step with WriteEventInfoStruct.
        /// </summary>
        public static uint GetSerializedSizeEventInfoStruct(EventInfoStruct eventInfo, TypeSerializationSizeVisitor typeSizeVisitor)
        {
            uint size = 0;
            size += sizeof(uint); //Flags;
            size += sizeof(uint); //NumParams
            size += sizeof(uint); //NumOptionalParams
            size += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(eventInfo.EventHelp);
            size += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(eventInfo.EventName);
            foreach (var param in eventInfo.ParamList)
            {
                size += GetSerializedSizeOfParamInfo(param, typeSizeVisitor);
            }
            return size;
        }
        /// <summary>
        /// Mirrors WritePropInfo: flags, the name string, then the full type descriptor of
        /// PropType.
        /// </summary>
        public static uint GetSerializedSizePropInfo(PropInfo propInfo, TypeSerializationSizeVisitor typeSizeVisitor)
        {
            uint size = 0;
            size += sizeof(uint); //Flags;
            size += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(propInfo.PropName);
            size += GetSerializedSizeOfTypeInfo(propInfo.PropType, typeSizeVisitor);
            return size;
        }

        /// <summary>
        /// Mirrors WriteParamInfo: flags, the name string, then the full type descriptor of
        /// ParamType.
        /// </summary>
        static uint GetSerializedSizeOfParamInfo(ParamInfo paramInfo, TypeSerializationSizeVisitor typeSizeVisitor)
        {
            uint size = 0;
            size += sizeof(uint); //Flags;
            size += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(paramInfo.ParamName);
            size += GetSerializedSizeOfTypeInfo(paramInfo.ParamType, typeSizeVisitor);
            return size;
        }
        /// <summary>
        /// A null EnumInfo adds zero bytes, which matches WriteEnumInfo writing nothing for null.
        /// Values are counted as numEnums × 8 bytes, so numEnums must equal the length of
        /// valueArray that the writer walks. Example: an int-backed enum with names A, B and C
        /// gives 16 for "System.Int32", 4 for the count, 3 × 5 for the names, 24 for the values and
        /// 4 for typeSize, 63 bytes in all.
        /// </summary>
        public static uint GetSerializedSizeOfEnumInfo(EnumInfo enumInfo)
        {
            if (enumInfo == null) return 0;
            uint size = 0;
            size += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(enumInfo.typeName);
            size += sizeof(int); //number of enums;
            foreach (string name in enumInfo.nameArray) //for var sized collection
            {
                size += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(name);
            }
            size += (sizeof(Int64)) * (uint)enumInfo.numEnums;//for var sized collection, size is known
            size += sizeof(uint); //Enum typesize;
            return size;
        }
        /// <summary>
        /// Fixed fields are summed locally. The NIStdType's share comes from the visitor, whose
        /// size is read right after it visits Type, and enum data is added last, the same order
        /// WriteTypeInfo uses.
        /// </summary>
        public static uint GetSerializedSizeOfTypeInfo(TypeInfo typeInfo, TypeSerializationSizeVisitor typeSizeVisitor)
        {
            int size = 0;
            size += sizeof(uint); //Flags;
            size += (int)SolvoMexBufferAccessor.GetSerializedUTF8StrSize(typeInfo.TypeName);
            size += (int)SolvoMexBufferAccessor.GetSerializedUTF8StrSize(typeInfo.TypeFQN);
            size += (int)SolvoMexBufferAccessor.GetSerializedUTF8StrSize(typeInfo.TypeAssembly);
            size += (int)SolvoMexBufferAccessor.GetSerializedUTF8StrSize(typeInfo.TypeAssemblyPath);
            size += (int)SolvoMexBufferAccessor.GetSerializedUTF8StrSize(typeInfo.ElementTypeName);
            size += (int)SolvoMexBufferAccessor.GetSerializedUTF8StrSize(typeInfo.ElementTypeAssembly);
            size += sizeof(int); //ArrDim;
            typeInfo.Type.AcceptVisitor(typeSizeVisitor);
            return (uint)size + typeSizeVisitor.GetSize() + GetSerializedSizeOfEnumInfo(typeInfo.EnumInfo);
        }

        /// <summary>
        /// The count written is NumParams + 1, while the size method counts four bytes either way.
        /// ReflectMethodParamInfo likewise stores each parameter one slot above its position.
        /// </summary>
        public static void WriteMethInfo(MethInfo methInfo, ISolvoMexBufferWriter writer, TypeSerializationVisitor typeVisitor)
        {
            writer.WriteInt32(methInfo.Flags);
            writer.WriteInt32(methInfo.NumParams + 1);
            writer.WriteInt32(methInfo.NumOptionalParams);
            writer.WriteUTF8String(methInfo.MethHelp);
            writer.WriteUTF8String(methInfo.MethName);

            foreach (var param in methInfo.ParamList)
            {
                WriteParamInfo(param, writer, typeVisitor);
            }
        }

        public static void WriteEventInfoStruct(EventInfoStruct eventInfo, ISolvoMexBufferWriter writer, TypeSerializationVisitor typeVisitor)
        {
            writer.WriteInt32(eventInfo.Flags);
            writer.WriteInt32(eventInfo.NumParams + 1);
            writer.WriteInt32(eventInfo.NumOptionalParams);
            writer.WriteUTF8String(eventInfo.EventHelp);
            writer.WriteUTF8String(eventInfo.EventName);

            foreach (var param in eventInfo.ParamList)
            {
                WriteParamInfo(param, writer, typeVisitor);
            }
        }

        public static void WritePropInfo(PropInfo propInfo, ISolvoMexBufferWriter writer, TypeSerializationVisitor typeVisitor)
        {
            writer.WriteInt32(propInfo.Flags);
            writer.WriteUTF8String(propInfo.PropName);
            WriteTypeInfo(propInfo.PropType, writer, typeVisitor);
        }

        static void WriteParamInfo(ParamInfo paramInfo, ISolvoMexBufferWriter writer, TypeSerializationVisitor typeVisitor)
        {
            writer.WriteInt32(paramInfo.Flags);
            writer.WriteUTF8String(paramInfo.ParamName);
            WriteTypeInfo(paramInfo.ParamType, writer, typeVisitor);
        }
        /// <summary>
        /// Names and values are written as two separate runs, all names and then all values, not as
        /// pairs; a reader must consume them in that order.
        /// </summary>
        static void WriteEnumInfo(EnumInfo enumInfo, ISolvoMexBufferWriter writer)
        {
            if (enumInfo == null) return;
            writer.WriteUTF8String(enumInfo.typeName);
            writer.WriteInt32(enumInfo.numEnums);
            foreach (var name in enumInfo.nameArray)
                writer.WriteUTF8String(name);
            foreach (var value in enumInfo.valueArray)
                writer.WriteInt64(value);
            writer.WriteUInt32(enumInfo.typeSize);

        }
        /// <summary>
        /// This field order defines the layout that GetSerializedSizeOfTypeInfo sums: flags, six
        /// length-prefixed strings, the array rank, the visitor's encoding of Type, and optional
        /// enum data.
        /// </summary>
        public static void WriteTypeInfo(TypeInfo typeInfo, ISolvoMexBufferWriter writer, TypeSerializationVisitor typeVisitor)
        {
            writer.WriteInt32(typeInfo.Flags);
            writer.WriteUTF8String(typeInfo.TypeName);
            writer.WriteUTF8String(typeInfo.TypeFQN);
            writer.WriteUTF8String(typeInfo.TypeAssembly);
            writer.WriteUTF8String(typeInfo.TypeAssemblyPath);
            writer.WriteUTF8String(typeInfo.ElementTypeName);
            writer.WriteUTF8String(typeInfo.ElementTypeAssembly);
            writer.WriteInt32(typeInfo.ArrDim);
            typeInfo.Type.AcceptVisitor(typeVisitor);
            WriteEnumInfo(typeInfo.EnumInfo, writer);
        }

        /// <summary>
        /// Encoding.UTF8.GetBytes throws ArgumentNullException for a null string.
        /// </summary>
        public static byte[] GetUTF8EncodedByteStream(string str)
        {
            return System.Text.Encoding.UTF8.GetBytes(str);
        }
        /// <summary>
        /// Sizes the payload that WriteEventData produces. Types are converted first, with by-ref
        /// types reduced to their element type, because both the descriptor size and the value size
        /// depend on the NIStdType. This method adds all type descriptors and then all values,
        /// while the writer interleaves them; the sum is the same either way. paramData must not be
        /// longer than paramTypes, since each value is paired with the NIStdType at its index.
        /// </summary>
        public static uint GetEventBufferSize(object[] paramData, System.Type[] paramTypes, string eventID, OutOfProcessDNCoreSession session,EventInfoStruct eventInfo)
        {
            uint size = 0;
            size += sizeof(int);                                            //length of eventID
            size += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(eventID); //eventID with its own byte count
            size += sizeof(int);                                            //paramTypes.length;
            NIStdType[] paramTypeNIStdTypes = new NIStdType[paramTypes.Length];
            for (int p = 0; p < paramTypes.Length; p++)                       //We need converted NIStdType of params to calculate the correct size
            {
                paramTypeNIStdTypes[p] = DNCoreInteropType.NIStdTypeFromType(paramTypes[p].IsByRef ? paramTypes[p].GetElementType() : paramTypes[p]);
            }
            TypeSerializationSizeVisitor typeSizeVisitor = new TypeSerializationSizeVisitor(session);
            for(int p = 0;p<paramTypes.Length;p++)
            {
                paramTypeNIStdTypes[p].AcceptVisitor(typeSizeVisitor);
                size += typeSizeVisitor.GetSize();
                
            }

            for(int p = 0;p<paramData.Length;p++)
            {
                SerializationSizeVisitor sizeVisitor = new SerializationSizeVisitor(paramData[p], session);
                paramTypeNIStdTypes[p].AcceptVisitor(sizeVisitor);
                size += sizeVisitor.GetSize();
            }


            size += GetSerializedSizeEventInfoStruct(eventInfo, new TypeSerializationSizeVisitor(session));
            return size;

            
        }

        /// <summary>
        /// Layout: the eventID's character count as a uint, eventID as a length-prefixed UTF-8
        /// string, and the number of parameter types. Then each value's type descriptor followed by
        /// its data, and finally the EventInfoStruct. Example: eventID "ab" with one int argument
        /// writes 2, then 4 + 2 string bytes, then 1, then the int's descriptor and value.
        /// </summary>
        public static void WriteEventData(object[] paramData, System.Type[] paramTypes, string eventID,ISolvoMexBufferWriter writer, OutOfProcessDNCoreSession session, EventInfoStruct eventInfo)
        {

            writer.WriteUInt32((uint)eventID.Length);
             writer.WriteUTF8String(eventID);
             writer.WriteUInt32((uint)paramTypes.Length);
            NIStdType[] paramTypeNIstdTypes = new NIStdType[paramTypes.Length];
            for (int p = 0;p<paramTypes.Length;p++)                           
            {
                paramTypeNIstdTypes[p] = DNCoreInteropType.NIStdTypeFromType(paramTypes[p].IsByRef? paramTypes[p].GetElementType():paramTypes[p]);
            }

            TypeSerializationVisitor typeVisitor = new TypeSerializationVisitor(writer, session);
            for(int p = 0;p<paramData.Length;p++)
            {                 
                paramTypeNIstdTypes[p].AcceptVisitor(typeVisitor);
                // A fresh SerializationVisitor is built for each value because the visitor is
                // constructed around that single object.
                SerializationVisitor serializerVisitor = new SerializationVisitor(paramData[p], writer, session);
                paramTypeNIstdTypes[p].AcceptVisitor(serializerVisitor);
            }

            WriteEventInfoStruct(eventInfo, writer, new TypeSerializationVisitor(writer, session));
            


        }

        /// <summary>
        /// Each argument is preceded by one presence byte. A nonzero byte means a value follows,
        /// decoded by a DeserializationVisitor for that parameter's NIStdType. A zero byte means
        /// nothing follows; the argument becomes the parameter's default value if it has one and
        /// stays null otherwise. argsT is filled for every parameter before any read, with by-ref
        /// types reduced to their element type. Example: for (int a, int b = 5) and bytes 1, a's
        /// data, 0, args becomes [a, 5].
        /// </summary>
        public static void DeserializeMethodParams(ISolvoMexBufferReader reader, System.Reflection.ParameterInfo[] paramInfo, IDNCoreSession session, out object[] args, out NIStdType[] argsT)
        {
            int paramLength = paramInfo.Length;
            args = new object[paramLength];
            argsT = new NIStdType[paramLength];
            for(uint i = 0; i<paramLength;i++)
            {
                Type paramType = paramInfo[i].ParameterType.IsByRef ? paramInfo[i].ParameterType.GetElementType(): paramInfo[i].ParameterType;
                argsT[i] = DNCoreInteropType.NIStdTypeFromType(paramType);
            }
            for (int param = 0; param < paramLength; param++)
            {
                if (reader.ReadByte() != 0)
                {

                    DeserializationVisitor visitor = new DeserializationVisitor(reader, session);
                    argsT[param].AcceptVisitor(visitor);
                    args[param] = visitor.GetData();
                }
                else if(paramInfo[param].HasDefaultValue)
                {
                    args[param] = paramInfo[param].DefaultValue;
                }
            }
        }

        /// <summary>
        /// Returns enum metadata for an enum type, or for an array whose element type is an enum.
        /// Anything else gives null, including a null type and a jagged array such as E[][], whose
        /// element is an array. typeName names the underlying type, for example System.Int32 with
        /// typeSize 4, and every value is widened to Int64. A ulong-backed enum holding a value
        /// above Int64.MaxValue makes Convert.ToInt64 throw OverflowException.
        /// </summary>
        public static EnumInfo CreateEnumInfo(Type paramType)
        {
            if (paramType != null && paramType.IsEnum)
            {
                return new EnumInfo()
                {
                    typeName = Enum.GetUnderlyingType(paramType).FullName,
                    numEnums = paramType.GetEnumNames().Length,
                    nameArray = paramType.GetEnumNames(),
                    valueArray = paramType.GetEnumValues().Cast<object>().Select(val=>Convert.ToInt64(val)).ToArray(),
                    typeSize = (uint)Marshal.SizeOf(Enum.GetUnderlyingType(paramType))
                };

            }
            else if(paramType != null && paramType.IsArray)
            {
                var elementType = paramType.GetElementType();
                if(elementType.IsEnum)
                {
                    return DNCoreUtils.CreateEnumInfo(elementType);
                }
            }
            return null;
        }
        /// <summary>
        /// reflectedParams must hold at least sourceParams.Length + 1 entries, because each
        /// parameter lands at Position + 1 and index 0 is not written. By-ref parameters take
        /// kParamOut for out, kParamIn for [In], or both for a plain ref. By-value parameters are
        /// kParamIn only.
        /// </summary>
        public static void ReflectMethodParamInfo(System.Reflection.ParameterInfo[] sourceParams, ParamInfo[] reflectedParams,bool arrayHasCopyOutMask)
        {
            foreach(System.Reflection.ParameterInfo param in sourceParams)
            {
                var pInfo = new ParamInfo()
                {
                    ParamName = param.Name ?? "",
                    Flags = ParameterFlags.None
                };
                System.Type typeInfo;
                if (param.ParameterType.IsByRef)
                {
                    pInfo.Flags |= param.IsOut ? ParameterFlags.kParamOut : ParameterFlags.None;
                    pInfo.Flags |= param.IsIn ? ParameterFlags.kParamIn : ParameterFlags.None;
                    if (pInfo.Flags == ParameterFlags.None)
                    {
                        pInfo.Flags = ParameterFlags.kParamOut | ParameterFlags.kParamIn;
                    }
                    // typeInfo drops the by-ref wrapper, but the copy-out check below reads
                    // param.ParameterType. A ref int[] is therefore not an array there and never
                    // gets kParamCopyOut, while a by-value int[] with the mask requested ends up
                    // as kParamIn | kParamCopyOut.
                    typeInfo = param.ParameterType.GetElementType();
                }
                else
                {
                    pInfo.Flags = ParameterFlags.kParamIn;
                    typeInfo = param.ParameterType;
                }
                // Only arrays that are not out parameters get kParamCopyOut, and only when the
                // caller asks for the copy-out mask.
                if (arrayHasCopyOutMask && ((pInfo.Flags & ParameterFlags.kParamOut) != ParameterFlags.kParamOut && param.ParameterType.IsArray))
                    pInfo.Flags |= ParameterFlags.kParamCopyOut; //force-set for array because CopyOut mask is not reflected as event in the host callback thread. But Instead it is expected 
                                                                //as a paramameter that the user has to supply within the body event handler when the registered event is raised from device
                pInfo.Flags |= param.IsOptional ? ParameterFlags.kParamOpt : ParameterFlags.None;

                // ArrDim is the rank only for arrays whose element is not itself an array: int[,]
                // gives 2, while int[][] and non-arrays give 0. ElementTypeName and
                // ElementTypeAssembly describe the immediate element type only and are empty for
                // non-arrays. kTypeIsByRef still records a by-ref parameter even though the
                // descriptor uses the element type.
                pInfo.ParamType = new TypeInfo
                {
                    Type = DNCoreInteropType.NIStdTypeFromType(typeInfo),
                    TypeName = typeInfo.FullName,
                    TypeFQN = typeInfo.AssemblyQualifiedName,
                    TypeAssembly = typeInfo.Assembly.GetName().FullName,
                    TypeAssemblyPath = typeInfo.Assembly.Location,
                    Flags = param.ParameterType.IsByRef ? TypeFlags.kTypeIsByRef : TypeFlags.None,
                    ElementTypeName = typeInfo.IsArray ? typeInfo.GetElementType().FullName : string.Empty,
                    ElementTypeAssembly = typeInfo.IsArray ? typeInfo.GetElementType().Assembly.GetName().FullName : string.Empty,
                    ArrDim = typeInfo.IsArray && !typeInfo.GetElementType().IsArray ? typeInfo.GetArrayRank() : 0,
                    EnumInfo =DNCoreUtils.CreateEnumInfo(typeInfo),
                };
                // Enum flags are ORed onto kTypeIsByRef, so a ref E[] parameter carries both
                // kTypeIsByRef and kTypeIsArrayOfEnum, along with E's EnumInfo.
                pInfo.ParamType.Flags |= typeInfo.IsEnum ? TypeFlags.kTypeIsEnum : TypeFlags.None;
                pInfo.ParamType.Flags |= (typeInfo.IsArray && typeInfo.GetElementType().IsEnum) ? TypeFlags.kTypeIsArrayOfEnum : TypeFlags.None;               

                reflectedParams[param.Position + 1] = pInfo;

            }
        }



    }
}
