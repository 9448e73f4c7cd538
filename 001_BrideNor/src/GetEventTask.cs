/*
 * Looks up a named event on a .NET type and reports whether it is static. The static GetEvent runs
 * Execute in process and returns the EventInfo. The buffer path reads a type handle and a UTF-8
 * name, runs Execute, and writes the event handle followed by a one-byte static flag.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
  public class GetEventTask : DNCoreInteropExecutableTask
  {
    [return: MarshalAs(UnmanagedType.I4)]
    public static int GetEvent([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] Type type,
      [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.StringMarshaler")]string name,
    [Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")]out EventInfo eventInfo)
    {
      var task = new GetEventTask(InProcessDNCoreSession.GetInstance())
      {
        m_type = type,
        m_name = name
      };
      task.Execute();
      eventInfo = task.m_eventInfo;
      return 0;
    }

    public GetEventTask(IDNCoreSession session)
      : base(session) { }

    public override void DeserializeData()
    {
      ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
      m_type = (Type)m_session.DecodeHandle(reader.ReadIntPtr());
      m_name = reader.ReadUTF8String();
      m_dataBuffer.Close();
    }

    public override void Execute()
    {
      try
      {
        m_eventInfo = m_type.GetEvent(m_name);
        // Type.GetEvent does not search the base interfaces of an interface type, so a miss on an
        // interface falls back to a scan of its inherited interfaces.
        if (m_eventInfo == null && m_type.IsInterface)
        {
          m_eventInfo = FindEventInInterfaceHierarchy(m_type, m_name);
        }
        // Staticness comes from the add accessor; a missing event or a missing public add accessor
        // yields false.
        m_isStaticEvent = m_eventInfo?.GetAddMethod()?.IsStatic ?? false;
      }
      catch (Exception e)
      {
        m_eventInfo = null;
        SerializeError(e, ExceptionToError.GetErrorFromException(e));
      }
    }

    private EventInfo FindEventInInterfaceHierarchy(Type interfaceType, string eventName)
    {
      // GetInterfaces returns every interface the type inherits, directly or not, so the first one
      // in that array declaring the name wins.
      var interfaces = interfaceType.GetInterfaces();
      foreach (Type baseInterface in interfaces)
      {
        var eventInfo = baseInterface.GetEvent(eventName);
        if (eventInfo != null)
        {
          return eventInfo;
        }
      }
      return null;
    }

    public override void SerializeData()
    {
      m_dataBuffer.Alloc((UInt32)Marshal.SizeOf(typeof(IntPtr)) + 1);
      ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
      writer.WriteIntPtr(m_session.GetHandle(m_eventInfo));
      writer.WriteByte(m_isStaticEvent ? Convert.ToByte(1) : Convert.ToByte(0));
    }

    private Type m_type;
    private string m_name;
    private EventInfo m_eventInfo;
    private bool m_isStaticEvent;
  }
}
