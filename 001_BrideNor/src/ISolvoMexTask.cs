/*
 * Base contract shared by executable and schedulable tasks: serializing and deserializing their
 * data.
 */
namespace BrideNor
{
    public interface ISolvoMexTask
    {
        void SerializeData();
        void DeserializeData();
    }
}
