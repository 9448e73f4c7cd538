// Stand-in for the native host program that loads the bridge: it makes the shared buffers and
// events through niIPC, calls InProcessDNCoreInitializer.Initialize through an unmanaged function
// pointer, then sends one task per input line and prints the reply, and services the bridge's
// callbacks on its own thread.
//
// A line is: task (a DNCoreInteropTaskExecutor.TaskID name or number), request fields, then "->"
// and the reply fields to print. Request fields: s:text (UTF-8 string), u8: i8: i16: u16: i32: u32:
// i64: u64: f32: f64: p: (pointer), where p:$name uses a handle kept from an earlier reply, and
// i16: also takes a task name.
// Reply fields: s u8 i8 i16 u16 i32 u32 i64 u64 f32 f64 p; v (a type record and its value);
// t (a type record); ti (a type-information record); name=field keeps the value as $name;
// [ fields ] reads an Int32 count and then the fields that many times; [ $name fields ] takes the
// count from a kept value.
// "callback-reply <request fields>" sets what the host answers to event callbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BrideNor;

public sealed unsafe class NativeHost
{
    private const int RefnumOffset = 8;
    private const int TaskIdOffset = 16;
    private readonly OutOfProcessInteropBuffer m_taskBuffer = new();
    private readonly OutOfProcessInteropBuffer m_callbackBuffer = new();
    private readonly OutOfProcessInteropBuffer m_errorBuffer = new();
    private readonly NIEventWaitHandle m_request = NewEvent(), m_response = NewEvent();
    private readonly NIEventWaitHandle m_callbackCreated = NewEvent(), m_callbackFinished = NewEvent();
    private readonly object m_lock = new();
    private Thread m_serviceThread;

    public Dictionary<string, string> Variables { get; } = new();
    public List<string> Callbacks { get; } = new();
    private List<string> m_callbackReply = new();

    private static NIEventWaitHandle NewEvent() => new(Guid.NewGuid().ToString());

    public NativeHost(IEnumerable<string> aliveArguments = null, uint interopVersion = 3)
    {
        m_taskBuffer.Alloc(1 << 20);
        m_callbackBuffer.Alloc(1 << 16);
        m_errorBuffer.Alloc(4096);
        var alive = aliveArguments?.ToList() ?? new List<string>();
        var header = new SolvoMexBufferWriter(m_taskBuffer);
        header.WriteUTF8String("");
        header.WriteUTF8String(m_request.GetName());
        header.WriteUTF8String(m_response.GetName());
        header.WriteUTF8String("");
        header.WriteUInt32((uint)alive.Count);
        alive.ForEach(header.WriteUTF8String);
        var callbackHeader = new SolvoMexBufferWriter(m_callbackBuffer);
        callbackHeader.WriteUTF8String(m_callbackCreated.GetName());
        callbackHeader.WriteUTF8String(m_callbackFinished.GetName());

        var hostCreated = NewEvent();
        var names = new[] { m_taskBuffer.GetName(), m_callbackBuffer.GetName(), hostCreated.GetName() }
            .Select(name => Marshal.StringToCoTaskMemUTF8(name)).ToArray();
        var args = new InProcessDNCoreInitializer.InitArgs
        {
            TaskBufferName = (char*)names[0],
            TaskBufferSize = m_taskBuffer.GetSize(),
            ManagedToNativeTaskBufferName = (char*)names[1],
            ManagedToNativeTaskBufferSize = m_callbackBuffer.GetSize(),
            HostCreatedEventName = (char*)names[2],
            InteropVersion = interopVersion,
        };
        delegate* unmanaged<InProcessDNCoreInitializer.InitArgs*, void> initialize = &InProcessDNCoreInitializer.Initialize;
        initialize(&args);
        hostCreated.Wait(30000);
        // The header has been read: no task has completed yet.
        Marshal.WriteInt64(m_taskBuffer.GetHandle() + RefnumOffset, 0);
        hostCreated.Dispose();
        Array.ForEach(names, Marshal.FreeCoTaskMem);
        StartService();
    }

    /// <summary>Reads the alive counter at offset 0 of the task buffer.</summary>
    public long AliveCounter => Marshal.ReadInt64(m_taskBuffer.GetHandle());

    public bool ServiceRunning => m_serviceThread.IsAlive;

    public void StartService()
    {
        m_serviceThread = new Thread(ServiceLoop) { IsBackground = true };
        m_serviceThread.Start();
    }

    /// <summary>Runs one input line and returns what the host prints for it.</summary>
    public string Run(string line)
    {
        var tokens = Regex.Matches(line, "\"[^\"]*\"|[^\\s\"]+(\"[^\"]*\")?").Select(m => m.Value.Replace("\"", "")).ToList();
        if (tokens.Count == 0)
            return "";
        if (tokens[0] == "callback-reply")
        {
            m_callbackReply = tokens.Skip(1).ToList();
            return "callback reply set";
        }
        int arrow = tokens.IndexOf("->");
        var requestTokens = tokens.Skip(1).Take(arrow < 0 ? tokens.Count - 1 : arrow - 1);
        var replyTokens = arrow < 0 ? new List<string>() : tokens.Skip(arrow + 1).ToList();
        short taskId = short.TryParse(tokens[0], out short id) ? id : (short)Enum.Parse<DNCoreInteropTaskExecutor.TaskID>(tokens[0]);
        lock (m_lock)
        {
            return Send(taskId, Encode(requestTokens), replyTokens);
        }
    }

    private string Send(short taskId, byte[] request, List<string> replyTokens)
    {
        var data = new OutOfProcessInteropBuffer();
        data.Alloc((uint)Math.Max(request.Length, 4));
        Marshal.Copy(request, 0, data.GetHandle(), request.Length);
        Marshal.WriteInt32(m_errorBuffer.GetHandle(), 0);

        var writer = new SolvoMexBufferWriter(m_taskBuffer);
        writer.Skip64();
        writer.SkipPtr();
        writer.WriteInt16(taskId);
        writer.WriteUInt32(m_errorBuffer.GetSize());
        writer.WriteUTF8String(m_errorBuffer.GetName());
        writer.WriteUInt32(data.GetSize());
        writer.WriteUTF8String(data.GetName());
        m_request.Set();
        m_response.Wait(NIEventWaitHandle.INFINITE_TIMEOUT);
        data.Close();

        var error = Read(m_errorBuffer.GetHandle(), m_errorBuffer.GetSize());
        uint code = error.ReadUInt32();
        if (code != 0)
            return $"error {code}: {ReadString(error).Trim()}";
        var reply = Read(m_taskBuffer.GetHandle() + TaskIdOffset, 4096);
        uint size = reply.ReadUInt32();
        string name = ReadString(reply);
        if (replyTokens.Count == 0)
            return "ok";
        var replyBuffer = new OutOfProcessInteropBuffer();
        replyBuffer.Open(name, size);
        var output = new List<string>();
        Decode(Read(replyBuffer.GetHandle(), size), replyTokens, output);
        replyBuffer.Close();
        return string.Join(" ", output);
    }

    private void ServiceLoop()
    {
        while (true)
        {
            m_callbackCreated.Wait(NIEventWaitHandle.INFINITE_TIMEOUT);
            var request = Read(m_callbackBuffer.GetHandle(), 4096);
            request.ReadInt64();
            short taskId = request.ReadInt16();
            if (taskId == (short)DNCoreInteropTaskScheduler.TaskID.kExecuteEventCbkMeth)
            {
                request.ReadUInt32();
                ReadString(request);
                uint size = request.ReadUInt32();
                var data = new OutOfProcessInteropBuffer();
                data.Open(ReadString(request), size);
                var eventData = Read(data.GetHandle(), size);
                data.Close();
                eventData.ReadUInt32();
                string eventId = ReadString(eventData);
                var values = new List<string>();
                uint count = eventData.ReadUInt32();
                for (int i = 0; i < count; i++)
                    values.Add(ReadValue(eventData, ReadType(eventData)));
                // The event record follows: flags, parameter count, optional count, then its name,
                // which ends the data.
                eventData.ReadBytes(12);
                ReadString(eventData);
                lock (Callbacks)
                    Callbacks.Add($"callback {eventId}: {string.Join(", ", values)}");
                Console.WriteLine(Callbacks.Last());

                byte[] answer = Encode(m_callbackReply);
                var reply = new OutOfProcessInteropBuffer();
                reply.Alloc((uint)Math.Max(answer.Length, 4));
                Marshal.Copy(answer, 0, reply.GetHandle(), answer.Length);
                var writer = new SolvoMexBufferWriter(m_callbackBuffer);
                writer.SkipPtr();
                writer.WriteUInt32(reply.GetSize());
                writer.WriteUTF8String(reply.GetName());
                m_callbackFinished.Set();
                // The bridge opens the reply before it returns from the callback.
                continue;
            }
            m_callbackFinished.Set();
            if (taskId == (short)DNCoreInteropTaskScheduler.TaskID.kDestroyNativeExecLoop)
                return;
        }
    }

    private byte[] Encode(IEnumerable<string> tokens)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        foreach (string token in tokens)
        {
            int colon = token.IndexOf(':');
            string kind = token[..colon], text = token[(colon + 1)..];
            if (text.StartsWith('$'))
                text = Variables[text[1..]];
            switch (kind)
            {
                case "s": var bytes = Encoding.UTF8.GetBytes(text); writer.Write((uint)bytes.Length); writer.Write(bytes); break;
                case "u8": writer.Write(byte.Parse(text)); break;
                case "i8": writer.Write(sbyte.Parse(text)); break;
                case "i16": writer.Write(short.TryParse(text, out short n) ? n : (short)Enum.Parse<DNCoreInteropTaskExecutor.TaskID>(text)); break;
                case "u16": writer.Write(ushort.Parse(text)); break;
                case "i32": writer.Write(int.Parse(text)); break;
                case "u32": writer.Write(uint.Parse(text)); break;
                case "i64": writer.Write(long.Parse(text)); break;
                case "u64": writer.Write(ulong.Parse(text)); break;
                case "f32": writer.Write(float.Parse(text)); break;
                case "f64": writer.Write(double.Parse(text)); break;
                case "p": writer.Write(long.Parse(text)); break;
                default: throw new FormatException("Unknown request field " + token);
            }
        }
        return stream.ToArray();
    }

    private int Decode(BinaryReader reader, List<string> tokens, List<string> output, int start = 0, int end = -1)
    {
        end = end < 0 ? tokens.Count : end;
        for (int i = start; i < end; i++)
        {
            string token = tokens[i];
            if (token == "[")
            {
                int close = i, depth = 0;
                do { depth += tokens[close] == "[" ? 1 : tokens[close] == "]" ? -1 : 0; close++; } while (depth > 0);
                bool counted = tokens[i + 1].StartsWith('$');
                int count = counted ? int.Parse(Variables[tokens[i + 1][1..]]) : reader.ReadInt32();
                output.Add($"count={count}");
                for (int n = 0; n < count; n++)
                    Decode(reader, tokens, output, counted ? i + 2 : i + 1, close - 1);
                i = close - 1;
                continue;
            }
            string[] parts = token.Split('=');
            string field = parts[^1];
            string value = field switch
            {
                "s" => ReadString(reader),
                "u8" => reader.ReadByte().ToString(),
                "i8" => reader.ReadSByte().ToString(),
                "i16" => reader.ReadInt16().ToString(),
                "u16" => reader.ReadUInt16().ToString(),
                "i32" => reader.ReadInt32().ToString(),
                "u32" => reader.ReadUInt32().ToString(),
                "i64" => reader.ReadInt64().ToString(),
                "u64" => reader.ReadUInt64().ToString(),
                "f32" => reader.ReadSingle().ToString(),
                "f64" => reader.ReadDouble().ToString(),
                "p" => reader.ReadInt64().ToString(),
                "v" => ReadValue(reader, ReadType(reader)),
                "t" => ReadType(reader).ToString(),
                "ti" => ReadTypeInfo(reader),
                _ => throw new FormatException("Unknown reply field " + token),
            };
            if (parts.Length > 1)
                Variables[parts[0]] = value;
            output.Add((parts.Length > 1 ? parts[0] + "=" : "") + value);
        }
        return end;
    }

    /// <summary>A type record: the type ID, then array dimensions and element type, or a type handle.</summary>
    private sealed record TypeRecord(short Id, int Dims = 0, TypeRecord Element = null, long Handle = 0, uint Size = 0)
    {
        public override string ToString() => Id switch
        {
            18 => $"array{Dims}<{Element}>",
            23 => $"object#{Handle}",
            32 => $"enum#{Handle}",
            _ => ((NIStdType.ID)Id).ToString()[1..],
        };
    }

    private static TypeRecord ReadType(BinaryReader reader)
    {
        short id = reader.ReadInt16();
        return id switch
        {
            18 => new TypeRecord(id, reader.ReadInt32(), ReadType(reader)),
            23 => new TypeRecord(id, Handle: reader.ReadInt64()),
            32 => new TypeRecord(id, Handle: reader.ReadInt64(), Size: reader.ReadUInt32()),
            _ => new TypeRecord(id),
        };
    }

    private static string ReadValue(BinaryReader reader, TypeRecord type)
    {
        switch (type.Id)
        {
            case 1: return "void";
            case 2: return (reader.ReadByte() != 0).ToString();
            case 3: return reader.ReadSByte().ToString();
            case 4: return reader.ReadInt16().ToString();
            case 5: return reader.ReadInt32().ToString();
            case 6: return reader.ReadInt64().ToString();
            case 7: return reader.ReadByte().ToString();
            case 8: return reader.ReadUInt16().ToString();
            case 9: return ((char)reader.ReadUInt16()).ToString();
            case 10: return reader.ReadUInt32().ToString();
            case 11: return reader.ReadUInt64().ToString();
            case 12: return reader.ReadSingle().ToString();
            case 13: return reader.ReadDouble().ToString();
            case 14: return reader.ReadInt64().ToString();
            case 16: return ReadString(reader);
            case 21: return new DateTime(reader.ReadInt64(), DateTimeKind.Utc).ToString("o");
            case 23: return "object#" + reader.ReadInt64();
            case 32: return (type.Size switch { 1 => reader.ReadByte(), 2 => reader.ReadInt16(), 8 => reader.ReadInt64(), _ => (long)reader.ReadInt32() }).ToString();
            case 18:
                int rank = reader.ReadInt32();
                var lengths = Enumerable.Range(0, rank).Select(_ => reader.ReadInt32()).ToArray();
                int total = lengths.Aggregate(1, (a, b) => a * b);
                var items = Enumerable.Range(0, total).Select(_ => ReadValue(reader, type.Element));
                return $"[{string.Join("x", lengths)}: {string.Join(", ", items)}]";
            default: throw new FormatException("Unknown type ID " + type.Id);
        }
    }

    private static string ReadTypeInfo(BinaryReader reader)
    {
        int flags = reader.ReadInt32();
        var strings = Enumerable.Range(0, 6).Select(_ => ReadString(reader)).ToArray();
        int dims = reader.ReadInt32();
        string text = $"{{flags={flags} type={strings[0]} dims={dims} record={ReadType(reader)}";
        if ((flags & (TypeFlags.kTypeIsEnum | TypeFlags.kTypeIsArrayOfEnum)) != 0)
        {
            string underlying = ReadString(reader);
            int count = reader.ReadInt32();
            var names = Enumerable.Range(0, count).Select(_ => ReadString(reader)).ToArray();
            var values = Enumerable.Range(0, count).Select(_ => reader.ReadInt64()).ToArray();
            text += $" enum={underlying}:{string.Join(",", names.Zip(values, (n, v) => n + "=" + v))} size={reader.ReadUInt32()}";
        }
        return text + "}";
    }

    private static string ReadString(BinaryReader reader) => Encoding.UTF8.GetString(reader.ReadBytes((int)reader.ReadUInt32()));

    private static BinaryReader Read(nint address, uint size)
    {
        var bytes = new byte[size];
        Marshal.Copy(address, bytes, 0, (int)size);
        return new BinaryReader(new MemoryStream(bytes));
    }
}
