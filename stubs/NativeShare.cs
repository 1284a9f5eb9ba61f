// Stands in for the phone's share sheet (NativeShare): the shared text and file are logged.
using UnityEngine;

public static class NativeShare
{
    public static void Share(string body, string filePath, string url, string subject, string mimeType, bool chooser, string chooserText)
    {
        Debug.Log("Share: \"" + body + "\" file: " + filePath);
    }
}
