// Stand-in for the FileAction delegate of EasyStorage, a third-party XNA save library that NuGet
// does not serve: the code that reads or writes a save file, given the file's open stream.
using System.IO;

namespace EasyStorage
{
    public delegate void FileAction(Stream stream);
}
