// Stand-in for the Nintendo Switch controller SDK (nn.hid): the button flags that Prophet.cs names in its Switch build.
namespace nn.hid
{
    [System.Flags]
    public enum NpadButton : long { A = 1, B = 2, X = 4, Y = 8 }
}
