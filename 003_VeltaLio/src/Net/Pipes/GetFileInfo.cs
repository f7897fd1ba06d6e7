/*
 * Pairs a file path with that file's content as strings.
 */
using VeltaLio.Net.Pipes;
using System.Collections.Generic;

namespace VeltaLio.Net.Pipes
{
    public class GetFileInfo
    {
        public string filePath;
        public IEnumerable<string> content;
    }
}
