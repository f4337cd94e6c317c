/*
 * Treats a request as failed when it reports an error or returns HTML content.
 */
using System; 
using UnityEngine;
using MiniJSON;

public static class WWWExt
{
    public static bool IsError(this WWW w)
    {
        return !string.IsNullOrEmpty(w.error) || w.responseHeaders.ContainsKey("CONTENT-TYPE") && w.responseHeaders["CONTENT-TYPE"].Contains("html");
    }
}
