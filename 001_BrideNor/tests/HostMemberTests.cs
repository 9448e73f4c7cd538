/*
 * Checks through the shared host how members of the sample types are listed, found by name and
 * described. Load binds asm, counter, icounter and color and returns the Color lookup's text. Each
 * lookup prints a handle and a one-byte flag, and a name that isn't found prints 0 0.
 */
using System.Linq;
using Xunit;

public class HostMemberTests
{
    private static string Load()
    {
        Host.Run($"kLoadAssm s: s:{Host.SamplePath} -> asm=p s s");
        Host.Run("kGetType p:$asm s:BrideNor.Sample.Counter -> counter=p u8");
        Host.Run("kGetType p:$asm s:BrideNor.Sample.ICounter -> icounter=p u8");
        return Host.Run("kGetType p:$asm s:BrideNor.Sample.Color -> color=p u8");
    }

    [Fact]
    public void MembersAreListedAndFoundByName()
    {
        Assert.EndsWith(" 1", Load());
        Assert.Equal("0 0", Host.Run("kGetType p:$asm s:BrideNor.Sample.Missing -> p u8"));
        // The sample assembly exports five types: Color, INamed, ICounter, ChangedHandler and
        // Counter.
        Assert.StartsWith("count=5 ", Host.Run("kGetExportedTypes i16:kGetExportedTypes p:$asm -> [ p ]"));
        Assert.StartsWith("count=2 ", Host.Run("kGetCtors i16:kGetCtors p:$counter -> [ p ]"));
        // Counter has five properties: Instances, Name, Total, Color and Tag.
        Assert.StartsWith("count=5 ", Host.Run("kGetProps i16:kGetProps p:$counter -> [ p ]"));
        Assert.StartsWith("count=2 ", Host.Run("kGetEvents i16:kGetEvents p:$counter -> [ p ]"));
        Assert.StartsWith("count=1 ", Host.Run("kGetMeths i16:kGetMeths p:$icounter -> [ p ]"));
        // ICounter declares no property of its own, so the one listed property is Name from
        // INamed.
        Assert.StartsWith("count=1 ", Host.Run("kGetProps i16:kGetProps p:$icounter -> [ p ]"));

        Assert.NotEqual("ctor=0", Host.Run("kGetCtor p:$counter u32:1 i16:16 i32:1 -> ctor=p"));
        // The flag after the handle is 0 for the double Add and the instance event Changed, and 1
        // for Double, the static Instances and the static Created.
        Assert.EndsWith(" 0", Host.Run("kGetMeth p:$counter s:Add u32:2 i16:13 i32:1 i16:13 i32:1 -> p u8"));
        Assert.EndsWith(" 1", Host.Run("kGetMeth p:$counter s:Double u32:1 i16:5 i32:3 -> p u8"));
        // Joining both outputs checks that neither get_Name nor Name is bound to 0, even though
        // INamed declares them and ICounter doesn't.
        Assert.DoesNotContain("=0 ", Host.Run("kGetMeth p:$icounter s:get_Name u32:0 -> m=p u8") + Host.Run("kGetProp p:$icounter s:Name -> p=p u8"));
        Assert.Equal("0 0", Host.Run("kGetMeth p:$counter s:Nope u32:0 -> p u8"));
        Assert.Equal("0 0", Host.Run("kGetProp p:$counter s:Nope -> p u8"));
        Assert.EndsWith(" 1", Host.Run("kGetProp p:$counter s:Instances -> p u8"));
        Assert.EndsWith(" 1", Host.Run("kGetEvent p:$counter s:Created -> p u8"));
        Assert.EndsWith(" 0", Host.Run("kGetEvent p:$counter s:Changed -> p u8"));
        Assert.Equal("0 0", Host.Run("kGetEvent p:$counter s:Nope -> p u8"));
    }

    [Fact]
    public void ReflectionRecordsAndTypeTests()
    {
        Load();
        Host.Run("kGetMeth p:$counter s:Palette u32:1 i16:18 i32:1 i16:32 p:$color i32:1 -> palette=p u8");
        Host.Run("kGetEvent p:$counter s:Changed -> changed=p u8");
        Host.Run("kGetProp p:$counter s:Color -> colorProp=p u8");
        Host.Run("kGetCtor p:$counter u32:1 i16:16 i32:1 -> ctor=p");

        // kReflectType gives back the assembly handle already bound as asm, followed by the type's
        // full name.
        Assert.Equal(Host.Shared.Variables["asm"] + " BrideNor.Sample.Counter", Host.Run("kReflectType p:$counter -> p s"));
        Assert.StartsWith("{flags=1 type=BrideNor.Sample.Color dims=0 record=enum#", Host.Run("kGetTypeInfo p:$color -> ti"));
        Assert.StartsWith("0 n=2 0 BrideNor.Sample.Counter count=2 64 BrideNor.Sample.Counter", Host.Run("kReflectCtor p:$ctor -> i32 n=i32 i32 s [ $n i32 s ti ]"));
        string palette = Host.Run("kReflectMeth p:$palette -> i32 n=i32 i32 s [ $n i32 s ti ]");
        Assert.StartsWith("8 n=2 0 Palette count=2 72 Palette {flags=98 type=BrideNor.Sample.Color[] dims=1 record=array1<enum#", palette);
        // The enum record names the underlying Int32, each member with its value, and size 4.
        Assert.Contains("enum=System.Int32:Red=1,Green=2,Blue=4 size=4", palette);
        Assert.StartsWith("3 Color {flags=1 ", Host.Run("kReflectProp p:$colorProp -> i32 s ti"));
        string changed = Host.Run("kReflectEvent p:$changed -> i32 n=i32 i32 s [ $n i32 s ti ]");
        Assert.StartsWith("0 n=4 0 Changed count=4 72 Changed", changed);
        // ChangedHandler's by-ref total appears at position 3 as an Int32 entry named total.
        Assert.Contains("3 total {flags=16 type=System.Int32", changed);

        // Counter implements ICounter, but not the other way round.
        Assert.Equal("1", Host.Run("kDoesInheritFrom p:$counter p:$icounter -> u8"));
        Assert.Equal("0", Host.Run("kDoesInheritFrom p:$icounter p:$counter -> u8"));
        Host.Run("kInvokeCtor p:$ctor u8:1 s:alpha -> instance=p [ i32 v ]");
        Assert.Equal("1", Host.Run("kIsInstanceOfType p:$instance p:$icounter -> u8"));
        // The instance is an ICounter but not a Color.
        Assert.Equal("0", Host.Run("kIsInstanceOfType p:$instance p:$color -> u8"));
    }
}
