/*
 * Drives the shared host through its command text to show that Counter's instance event Changed
 * and static event Created reach the host's callback only between register and unregister. Each
 * result is bound to a name such as asm or instance, and later commands reuse it as $asm or
 * $instance.
 */
using System.Linq;
using Xunit;

public class HostEventTests
{
    [Fact]
    public void EventsReachTheHostOnlyWhileRegistered()
    {
        Host.Run($"kLoadAssm s: s:{Host.SamplePath} -> asm=p s s");
        Host.Run("kGetType p:$asm s:BrideNor.Sample.Counter -> counter=p u8");
        Host.Run("kGetCtor p:$counter u32:1 i16:16 i32:1 -> ctor=p");
        Host.Run("kInvokeCtor p:$ctor u8:1 s:events -> instance=p [ i32 v ]");
        Host.Run("kGetMeth p:$counter s:Add u32:1 i16:5 i32:1 -> add=p u8");
        Host.Run("kGetProp p:$counter s:Total -> total=p u8");
        Host.Run("kGetEvent p:$counter s:Changed -> changed=p u8");
        Host.Run("kGetEvent p:$counter s:Created -> created=p u8");
        // Clearing here means the final comparison sees only the callbacks this test caused.
        Host.Shared.Callbacks.Clear();

        // The callback's answer: return value 100, and 1000 for the by-ref total.
        Host.Run("callback-reply u8:1 i32:100 u8:1 i32:1000");
        Assert.Equal("0", Host.Run("kRegisterEvent p:$changed s:changed-1 p:$instance -> i32"));
        Assert.Equal("100 count=0", Host.Run("kInvokeMeth p:$add p:$instance u8:1 i32:5 -> v [ i32 v ]"));
        Assert.Equal("1000", Host.Run("kInvokePropGet p:$total p:$instance -> v"));
        Assert.Equal("0", Host.Run("kUnregisterEvent p:$changed s:changed-1 p:$instance -> i32"));
        // With no handler, Add keeps its own sum and returns it: 1000 + 7 = 1007.
        Assert.Equal("1007 count=0", Host.Run("kInvokeMeth p:$add p:$instance u8:1 i32:7 -> v [ i32 v ]"));

        Host.Run("callback-reply");
        // The static event has no instance, so p:0 takes the instance's place.
        Assert.Equal("0", Host.Run("kRegisterEvent p:$created s:created-1 p:0 -> i32"));
        Host.Run("kInvokeCtor p:$ctor u8:1 s:second -> p [ i32 v ]");
        Assert.Equal("0", Host.Run("kUnregisterEvent p:$created s:created-1 p:0 -> i32"));
        Host.Run("kInvokeCtor p:$ctor u8:1 s:third -> p [ i32 v ]");

        // Changed arrived once, with name events, value 5 and total 0 + 5 = 5; only the second
        // constructor raised Created.
        Assert.Equal(new[] { "callback changed-1: events, 5, 5", "callback created-1: second" }, Host.Shared.Callbacks);
    }
}
