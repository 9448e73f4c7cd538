using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
    /// <summary>
    /// Runs one reflected method call for the native side, either directly through InvokeMethod or
    /// through the DeserializeData, Execute, SerializeData sequence on a session buffer.
    /// </summary>
    public class InvokeMethodTask : DNCoreInteropExecutableTask
    {
        MethodInfo m_meth;
        Object m_instance;
        Object[] m_args;
        NIStdType[] m_argsT;
        NIStdType m_retT = null;
        Object m_ret = null;

        // This method is used for calling a method on the instance and returning the result.
        [return: MarshalAs(UnmanagedType.I4)]
        static public Int32 InvokeMethod([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] MethodInfo meth,
            [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] Object instance,
            [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.SerializedArrayMarshaler`1[[System.Object, System.Runtime, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a]]")] Object[] args,
            [In, Out][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.ClientReturnDataMarshaler")] ReturnableSerializedData retData)
        {
            // The direct path skips DeserializeData, so m_argsT stays null and only the return
            // value and its type reach retData; out and array arguments are not copied back here.
            InvokeMethodTask task = new InvokeMethodTask(InProcessDNCoreSession.GetInstance())
            {
                m_meth = meth,
                m_instance = instance,
                m_args = args,
            };

            task.Execute();
            retData.ret = task.m_ret;
            retData.dataT = task.m_retT;
            // Always 0; a failure is recorded by SerializeError inside Execute, and retData then
            // carries a null value and a null type.
            return 0;
        }

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
            // The method handle is read before the instance handle; the writer on the native side
            // must use the same order.
            m_meth = (MethodInfo)m_session.DecodeHandle(reader.ReadIntPtr());
            m_instance = m_session.DecodeHandle(reader.ReadIntPtr());

            //ParamInfos are expected to be set for invoking the Method
            ParameterInfo[] paramInfos = m_meth.GetParameters();
            // Argument values and their interop types are read against the method's own parameter
            // list, so the buffer must hold exactly one entry per parameter, in declaration order.
            DNCoreUtils.DeserializeMethodParams(reader, paramInfos, m_session, out m_args, out m_argsT);
            m_dataBuffer.Close();
        }

        public override void Execute()
        {
            try
            {
                // Reflection would throw a TargetException for a null target; this turns it into
                // the same NullReferenceException a direct call would raise.
                if (!DNCoreUtils.IsStatic(m_meth) && m_instance == null)
                {
                    throw new NullReferenceException("(System.NullReferenceException: Object reference not set to an instance of an object)");
                }
                m_ret = m_meth.Invoke(m_instance, m_args);
                // We need to serialize the return type.
                Type retType = m_meth.ReturnType;
                if (retType.IsByRef)
                {
                    retType = retType.GetElementType();
                }
                // The runtime type of the result wins over the declared type, so an object-typed
                // method returning a boxed int reports int; a null result falls back to the
                // declared type.
                Type t = m_ret?.GetType() ?? retType;
                if (t.IsByRef)
                {
                    // Usually it should return RefType(referenced object type) instead of RefType of RefType.
                    t = t.GetElementType();
                }
                // Sometimes a void method returns an empty array because of the .net reflection bug. So both
                // meth return type is T[] and m_ret type is T[] then set m_retT as T[] type
                if (retType.IsArray && t.IsArray && retType.IsAssignableFrom(t))
                {
                    // An array result keeps the declared array type when it fits it, so the
                    // element type sent back matches the signature.
                    t = retType;
                }
                else if (!retType.IsValueType && !t.IsValueType && retType.IsAssignableFrom(t))
                {
                    // For reference types the declared type is kept whenever a reference-typed
                    // result fits it, e.g. a method declared to return a base class reports that
                    // base class, not the derived runtime class.
                    t = retType;
                }
                m_retT = DNCoreInteropType.NIStdTypeFromType(t);
            }
            catch (Exception ex)
            {
                // Both are cleared so SerializeData is not entered with a half-filled result.
                m_ret = null;
                m_retT = null;
                SerializeError(ex, ExceptionToError.GetErrorFromException(ex));
            }
        }

        public override void SerializeData()
        {
            TypeSerializationSizeVisitor visitorTypeRet = new TypeSerializationSizeVisitor(m_session);
            m_retT.AcceptVisitor(visitorTypeRet);
            SerializationSizeVisitor visitorDataRet = new SerializationSizeVisitor(m_ret, m_session);
            m_retT.AcceptVisitor(visitorDataRet);
            // Size is computed first with the same visitors that later write, so the buffer is
            // allocated once at its exact size; any change to the write order must be mirrored
            // here.
            uint dataSize = visitorTypeRet.GetSize() + visitorDataRet.GetSize();

            // No of output args
            dataSize += (uint)Marshal.SizeOf(typeof(Int32));

            // Get the indices of the parameters returned as byRef or Array.
            List<int> byRefArrayReferencedArgIndices = m_meth.GetParameters().Select((param, index) => new { Param = param, Index = index })
                .Where(item => item.Param.ParameterType.IsByRef || item.Param.ParameterType.IsArray).Select(item => item.Index).ToList();
            // Each written-back argument costs an Int32 index plus its type and data, matching the
            // loop that writes them below.
            for (int i = 0; i < byRefArrayReferencedArgIndices.Count; i++)
            {
                visitorTypeRet = new TypeSerializationSizeVisitor(m_session);
                int index = byRefArrayReferencedArgIndices[i];
                m_argsT[index].AcceptVisitor(visitorTypeRet);
                visitorDataRet = new SerializationSizeVisitor(m_args[index], m_session);
                m_argsT[index].AcceptVisitor(visitorDataRet);
                dataSize += (uint)Marshal.SizeOf(typeof(Int32)) + visitorTypeRet.GetSize() + visitorDataRet.GetSize();
            }
            m_dataBuffer.Alloc(dataSize);

            ISolvoMexBufferWriter writerRet = new SolvoMexBufferWriter(m_dataBuffer);
            TypeSerializationVisitor visitorTypeWriter = new TypeSerializationVisitor(writerRet, m_session);
            SerializationVisitor visitorDataWriter = new SerializationVisitor(m_ret, writerRet, m_session);
            // Write return types data
            m_retT.AcceptVisitor(visitorTypeWriter);
            m_retT.AcceptVisitor(visitorDataWriter);

            //Write back byRef and array type arg data
            writerRet.WriteInt32(byRefArrayReferencedArgIndices.Count);
            for (int i = 0; i < byRefArrayReferencedArgIndices.Count; i++)
            {
                int index = byRefArrayReferencedArgIndices[i];
                visitorDataWriter = new SerializationVisitor(m_args[index], writerRet, m_session);
                //write index of the byRef arg
                writerRet.WriteInt32(index);
                // The single type writer is reused across arguments since it keeps only the
                // writer; the data writer is recreated because it is bound to one value.
                m_argsT[index].AcceptVisitor(visitorTypeWriter);
                m_argsT[index].AcceptVisitor(visitorDataWriter);
            }
        }

        public InvokeMethodTask(IDNCoreSession session) : base(session)
        {
        }
    }
}
