/*
 * Answers native requests for reflection members of an owner: the exported and forwarded types of
 * an assembly, or the constructors, methods, properties with fields, or events of a type. The task
 * ID chooses which set. A request arrives in one of two ways. The static GetMemberHandles entry
 * sets the ID and owner directly, or DeserializeData reads them from the data buffer. Execute then
 * fills m_members, or passes any exception to SerializeError. SerializeData writes the result back
 * as a count followed by one session handle per member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
    /**
	 * Task to get various Member Infos from owner (use the corresponding Task ID to specify which MemberInfo to request).
     * The list of member handle is sent through the data buffer.
	 */
    public class GetMemberHandlesTask : DNCoreInteropExecutableTask
    {
        public GetMemberHandlesTask(IDNCoreSession session) : base(session)
        {
        }

        [DNCoreInteropTaskFunction]
        [return: MarshalAs(UnmanagedType.I4)] // int
        public static int GetMemberHandles(
        [In, MarshalAs(UnmanagedType.U2)] UInt16 taskID,
        [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] object owner,
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.SerializedArrayMarshaler`1[[System.Reflection.MemberInfo, System.Runtime, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a]]")]
            out MemberInfo[] members)
        {
            // The task always uses the in-process session singleton here, because this entry is
            // called directly and not through a buffer.
            GetMemberHandlesTask task = new GetMemberHandlesTask(InProcessDNCoreSession.GetInstance()) { m_taskID = (DNCoreInteropTaskExecutor.TaskID)taskID, m_owner = owner };
            task.Execute();
            members = task.m_members;
            // Zero is returned even when Execute caught an exception, because errors go through
            // SerializeError and not through the return value.
            return 0; // ok
        }

        private bool IsGenericType(Type type)
        {
            // Only open generic definitions such as List<> match; closed constructed types pass
            // through.
            return type.IsGenericTypeDefinition;
        }
        public override void DeserializeData()
        {
            // The reads must follow the order the native side wrote them: a 16-bit task ID, then a
            // pointer-sized handle that the session decodes into the owner object.
            ISolvoMexBufferReader bufferReader = new SolvoMexBufferReader(m_dataBuffer);
            m_taskID = (DNCoreInteropTaskExecutor.TaskID)bufferReader.ReadInt16();
            m_owner = m_session.DecodeHandle(bufferReader.ReadIntPtr());
            // The same buffer is allocated again by SerializeData for the reply.
            m_dataBuffer.Close(); // the buffer is no longer needed
        }
        public override void Execute()
        {
            try
            {
                switch (m_taskID)
                {
                    case DNCoreInteropTaskExecutor.TaskID.kGetExportedTypes:
                        {
                            // For this task ID the owner must be an Assembly, or the cast throws
                            // and the exception is serialized as an error.
                            Assembly assembly = (Assembly)m_owner;
                            // Forwarded types are included so that types moved to another assembly
                            // still appear, and open generic definitions are filtered out by
                            // IsGenericType.
                            m_members = assembly.GetExportedTypes().Concat(assembly.GetForwardedTypes()).Where(typeInfo => !IsGenericType(typeInfo)).ToArray();
                            break;
                        }
                    case DNCoreInteropTaskExecutor.TaskID.kGetCtors:
                        {
                            Type ownerAsType = (Type)m_owner;
                            ConstructorInfo[] ctors = ownerAsType.GetConstructors();

                            // default ctor does not exist for valuetype => simulate it by adding the DefaultValueTypeConstructorInfo
                            if (ownerAsType.IsValueType && !ctors.Any(c => c.GetParameters().Length == 0))
                            {
                                // The appended entry stands for the implicit zero-argument
                                // constructor, so callers can create default instances of structs
                                // that declare only parameterized constructors.
                                ctors = ctors.Concat([(ConstructorInfo)new DefaultValueTypeConstructorInfo(ownerAsType)]).ToArray();
                            }
                            m_members = ctors;
                            break;
                        }
                    case DNCoreInteropTaskExecutor.TaskID.kGetMeths:
                        {
                            Type ownerAsType = (Type)m_owner;
                            List<MethodInfo> methods = new();
                            // Generic methods are excluded. So are special-name methods such as
                            // property and event accessors and operators, because properties and
                            // events are requested through their own task IDs.
                            var methodList = ownerAsType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public).Where(methodInfo => !methodInfo.IsGenericMethod && !methodInfo.IsSpecialName && !methodInfo.IsGenericMethodDefinition);
                            methods.AddRange(methodList);
                            // GetMethods on an interface does not return members of its base
                            // interfaces, so for interfaces each one returned by GetInterfaces is
                            // walked as well.
                            if (ownerAsType.IsInterface)
                            {
                                foreach (var interfaceType in ownerAsType.GetInterfaces())
                                {
                                    var interfaceMethodList = interfaceType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public).Where(methodInfo => !methodInfo.IsGenericMethod && !methodInfo.IsSpecialName && !methodInfo.IsGenericMethodDefinition);
                                    methods.AddRange(interfaceMethodList);
                                }
                            }
                            // Distinct removes any method that shows up more than once in the
                            // combined list.
                            m_members = methods.Distinct().ToArray();
                            break;
                        }
                    case DNCoreInteropTaskExecutor.TaskID.kGetProps:
                        {
                            Type ownerAsType = (Type)m_owner;
                            var tempMembers = new List<MemberInfo>();
                            PropertyInfo[] properties = ownerAsType.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                            tempMembers.AddRange(properties);
                            // Public fields are returned together with properties under the same
                            // task ID.
                            FieldInfo[] fields = ownerAsType.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                            tempMembers.AddRange(fields);
                            // For interfaces, only the properties of base interfaces are added;
                            // fields are not, because interfaces have no instance fields to
                            // inherit.
                            if (ownerAsType.IsInterface)
                            {
                                foreach (var interfaceType in ownerAsType.GetInterfaces())
                                {
                                    PropertyInfo[] interfaceProperties = interfaceType.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                                    tempMembers.AddRange(interfaceProperties);
                                }
                            }

                            m_members = tempMembers.Distinct().ToArray();
                            break;
                        }
                    case DNCoreInteropTaskExecutor.TaskID.kGetEvents:
                        {
                            Type ownerAsType = (Type)m_owner;
                            var tempMembers = new List<EventInfo>();
                            EventInfo[] events = ownerAsType.GetEvents(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                            tempMembers.AddRange(events);
                            if (ownerAsType.IsInterface)
                            {
                                foreach (var interfaceType in ownerAsType.GetInterfaces())
                                {
                                    EventInfo[] interfaceEvent = interfaceType.GetEvents(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                                    tempMembers.AddRange(interfaceEvent);
                                }
                            }

                            // Events of base interfaces are merged in the same way as methods and
                            // properties, and duplicates are dropped.
                            m_members = tempMembers.Distinct().ToArray();
                            break;
                        }
                    default:
                        // An unknown task ID raises this exception. It is caught below and
                        // reported through the error path like any other failure.
                        throw new NotImplementedException();
                }
            }
            catch (Exception ex)
            {
                SerializeError(ex, ExceptionToError.GetErrorFromException(ex));
            }
        }
        public override void SerializeData()
        {
            // ptr data: member count + member handles[count]
            m_dataBuffer.Alloc((uint)(4 + Marshal.SizeOf(typeof(IntPtr)) * m_members.Length));

            ISolvoMexBufferWriter bufferWriter = new SolvoMexBufferWriter(m_dataBuffer);
            bufferWriter.WriteInt32(m_members.Length);
            foreach (var member in m_members)
            {
                // GetHandle turns each MemberInfo into a handle that the native side can pass back
                // later, for example as the owner of a later request.
                bufferWriter.WriteIntPtr(m_session.GetHandle(member));
            }
        }

        /// <summary>
        /// The task ID and owner are set either by DeserializeData or by the object initializer in
        /// GetMemberHandles. Execute fills m_members, and both SerializeData and GetMemberHandles
        /// read it afterwards.
        /// </summary>
        DNCoreInteropTaskExecutor.TaskID m_taskID;
        object m_owner;
        MemberInfo[] m_members;
    }
}
