/*
 * Resolves a constructor of a .NET type from parameter type descriptors and per-parameter flags.
 * The static GetConstructor serves in-process callers: it fills the fields, runs Execute and
 * returns the ConstructorInfo. The buffer path calls DeserializeData, then Execute, then
 * SerializeData to write a handle for the result. Execute falls back to a
 * DefaultValueTypeConstructorInfo for parameterless value-type lookups and records exceptions
 * through SerializeError.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
  public class GetConstructorTask : DNCoreInteropExecutableTask
  {
    [return: MarshalAs(UnmanagedType.I4)]
    public static int GetConstructor([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] Type type,
      [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.SerializedArrayMarshaler`1[BrideNor.NIStdType]")]NIStdType[] paramTypes,
      [In, MarshalAs(UnmanagedType.I4)]int[] paramFlags,
    [Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")]out ConstructorInfo ctor)
    {
      // The object initializer sets the inputs after construction, taking the place of
      // DeserializeData on this path.
      var task = new GetConstructorTask(InProcessDNCoreSession.GetInstance())
      {
        m_type = type,
        m_paramTypes = paramTypes,
        m_paramFlags = paramFlags
      };
      task.Execute();
      ctor = task.m_ctor;
      // Returns 0 whether or not a constructor was found; a failed lookup shows only as a null
      // ctor plus whatever SerializeError recorded.
      return 0;
    }

    public GetConstructorTask(IDNCoreSession session)
      : base(session) { }

    public override void DeserializeData()
    {
      ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
      m_type = (Type)m_session.DecodeHandle(reader.ReadIntPtr());
      UInt32 numParams = reader.ReadUInt32();
      m_paramTypes = new NIStdType[numParams];
      m_paramFlags = new Int32[numParams];
      TypeDeserializationVisitor visitor = new TypeDeserializationVisitor(reader, m_session);
      for (UInt32 i = 0; i < numParams; ++i)
      {
        // For each parameter the wire order is an Int16 type ID, then whatever extra data the
        // visitor reads for that type, then an Int32 flags word, so the writer must emit the same
        // order.
        m_paramTypes[i] = DNCoreInteropType.NIStdTypeFromID((NIStdType.ID) reader.ReadInt16());
        m_paramTypes[i].AcceptVisitor(visitor);
        m_paramFlags[i] = reader.ReadInt32();
      }
      m_dataBuffer.Close();
    }

    public override void Execute()
    {
      try
      {
        // Parameters flagged kParamOut become by-ref types unless they are also kParamArraySameSized. A
        // null type list means a parameterless lookup, and the flags array must be at least as
        // long as the type list.
        var paramTypes = m_paramTypes?.Select((t, i) => ((m_paramFlags[i] & ParameterFlags.kParamOut) == ParameterFlags.kParamOut) && (m_paramFlags[i] & ParameterFlags.kParamArraySameSized) != ParameterFlags.kParamArraySameSized ? t.GetType().MakeByRefType() : t.GetType()).ToArray() ?? Type.EmptyTypes;
        m_ctor = m_type.GetConstructor(paramTypes);
        // Reflection lists no parameterless constructor for a struct that declares none, so an
        // empty-signature lookup on a value type gets a DefaultValueTypeConstructorInfo instead of
        // null.
        if (m_ctor == null && m_type.IsValueType && paramTypes.Length == 0)
        {
          m_ctor = new DefaultValueTypeConstructorInfo(m_type);
        }
      }
      catch (Exception e)
      {
        m_ctor = null;
        SerializeError(e, ExceptionToError.GetErrorFromException(e));
      }

    }

    public override void SerializeData()
    {
      // The reply is one pointer-sized handle: 8 bytes in a 64-bit process, 4 in a 32-bit one.
      m_dataBuffer.Alloc((uint)Marshal.SizeOf(typeof(IntPtr)));
      ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
      writer.WriteIntPtr(m_session.GetHandle(m_ctor));
    }

    private Type m_type;
    private Int32[] m_paramFlags;
    private NIStdType[] m_paramTypes;
    private ConstructorInfo m_ctor;
  }
}
