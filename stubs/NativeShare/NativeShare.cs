// Stand-in for the NativeShare plugin: there is no share sheet; Share() records what it was given in NativeShare.LastShared.
using System.Collections.Generic;

public class NativeShare
{
    public static NativeShare LastShared { get; private set; }

    public List<string> Files { get; } = new List<string>();
    public string Text { get; private set; }
    public string Subject { get; private set; }
    public string Title { get; private set; }

    public NativeShare AddFile(string filePath, string mime = null) { if (!string.IsNullOrEmpty(filePath)) Files.Add(filePath); return this; }
    public NativeShare SetText(string text) { Text = text; return this; }
    public NativeShare SetSubject(string subject) { Subject = subject; return this; }
    public NativeShare SetTitle(string title) { Title = title; return this; }
    public void Share() => LastShared = this;
}
