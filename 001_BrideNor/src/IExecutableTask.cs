/*
 * Extends ISolvoMexTask with metadata exchange through a SolvoMexTaskExecutor, an Execute step,
 * and error reporting through SerializeError plus an error flag.
 */
using System;

namespace BrideNor
{
    public interface IExecutableTask : ISolvoMexTask
    {
        void SerializeMetadata(SolvoMexTaskExecutor interopTaskExecutor);
        void DeserializeMetadata(SolvoMexTaskExecutor interopTaskExecutor);
        void Execute();
        void SerializeError(Exception e, PriviDorInternalError errorCode);
        Boolean m_errorOccurred { get; set; }
    };
}
