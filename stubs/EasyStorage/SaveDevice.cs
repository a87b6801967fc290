// Stand-in for the save device of EasyStorage, a third-party XNA save library that NuGet does not
// serve (the game keeps one in Global.saveDevice for its high scores). On the Xbox it wrapped a
// storage device; here it keeps real files: each container is a folder under the root folder given
// to the constructor (the game passes LocalApplicationData/CYLATO), each file a file in it.
using System;
using System.IO;

namespace EasyStorage
{
    public class SaveDevice
    {
        private readonly string rootFolder;

        public SaveDevice(string rootFolder)
        {
            this.rootFolder = Path.GetFullPath(rootFolder);
        }

        // Ready once the root folder exists or can be created.
        public bool IsReady
        {
            get
            {
                try
                {
                    Directory.CreateDirectory(rootFolder);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(FilePath(containerName, fileName));
        }

        // Opens the file for reading and runs the action on it; false (and the action is not run)
        // when there is no such file.
        public bool Load(string containerName, string fileName, FileAction action)
        {
            string path = FilePath(containerName, fileName);
            if (!File.Exists(path))
                return false;
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                action(stream);
            }
            return true;
        }

        // Creates the container folder and writes the file through the action. The write is done
        // before this returns (saving a small file takes no noticeable time); it goes to a temporary
        // file first and replaces the old file only once the action has finished, so a failed save
        // leaves the previous file whole.
        public void SaveAsync(string containerName, string fileName, FileAction action)
        {
            string path = FilePath(containerName, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            string temporary = path + ".tmp";
            try
            {
                using (FileStream stream = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    action(stream);
                }
                File.Move(temporary, path, true);
            }
            finally
            {
                if (File.Exists(temporary))
                    File.Delete(temporary);
            }
        }

        // rootFolder/containerName/fileName.
        private string FilePath(string containerName, string fileName)
        {
            return Path.Combine(rootFolder, containerName, fileName);
        }
    }
}
