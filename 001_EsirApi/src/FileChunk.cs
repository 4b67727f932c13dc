/*
 * Pairs a file name, empty by default, with an optional byte array.
 */
namespace Esir.Api;
public class FileChunk
{
    public string FileNameNoPath { get; set; } = "";
    public byte[]? Data { get; set; }
}
