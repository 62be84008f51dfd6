// Stand-in for the NativeShare plugin: there is no share sheet; Share() records what it was given in NativeShare.LastShared.
using System.Collections.Generic;

public class NativeShare
{
    public static NativeShare LastShared { get; private set; }

    public List<string> Files { get; } = new List<string>();

    public NativeShare AddFile(string filePath, string mime = null) { if (!string.IsNullOrEmpty(filePath)) Files.Add(filePath); return this; }
    public void Share() => LastShared = this;
}
