/*
 * Resolves a type by name within an assembly and reports whether it is an enum. In process,
 * GetType fills the fields and returns the Type. Over a buffer, it reads an assembly handle and a
 * UTF-8 name, then writes back the type handle plus one enum byte.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
  public class GetTypeTask : DNCoreInteropExecutableTask
  {
    [return: MarshalAs(UnmanagedType.I4)]
    public static int GetType([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] Assembly assm, [In,
      MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.StringMarshaler")]string name,
    [Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")]out Type type)
    {
      // The fields set here take the place of DeserializeData.
      var task = new GetTypeTask(InProcessDNCoreSession.GetInstance())
      {
        m_assm = assm,
        m_typeName = name
      };
      task.Execute();
      type = task.m_type;
      return 0;
    }

    public GetTypeTask(IDNCoreSession session)
      : base(session) { }

    public override void DeserializeData()
    {
      ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
      m_assm = (Assembly) m_session.DecodeHandle(reader.ReadIntPtr());
      m_typeName = reader.ReadUTF8String();
      m_dataBuffer.Close();
    }

    public override void Execute()
    {
      try
      {
        // Assembly.GetType(string) returns null rather than throwing when no type has that name,
        // so the catch covers other failures only.
        m_type = m_assm.GetType(m_typeName);
      }
      catch(Exception e)
      {
        m_type = null;
        SerializeError(e, ExceptionToError.GetErrorFromException(e));
      }

    }

    public override void SerializeData()
    {
      uint sz = (uint)Marshal.SizeOf(typeof(IntPtr));
      sz += 1; // bool
      m_dataBuffer.Alloc(sz);
      ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
      writer.WriteIntPtr(m_session.GetHandle(m_type));
      // A missing type is reported with enum byte 0 beside its handle.
      if (m_type == null)
      {
        writer.WriteUInt8((Byte)0);
      }
      else
      {
        writer.WriteUInt8((Byte)(m_type.IsEnum ? 1 : 0));
      }
    }

    private Assembly m_assm;
    private string m_typeName;
    private Type m_type;
  }
}
