// Stand-in for OpenNETCF.Desktop.Communication's RAPI (ActiveSync remote API to a Windows CE device), written from
// the PDA screens' calls. The device is a local folder named by the environment variable PDA_DEVICE_DIR: a device
// path such as \Program Files\MJPDAL3\DBS\dbMain.sdf is that path under the folder, and files copied to and from
// the device really move. No variable means no device driver; no folder means no device attached.
using System;
using System.IO;

namespace OpenNETCF.Desktop.Communication
{
    public class RAPIException : Exception
    {
        public RAPIException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class RAPI
    {
        public const string DeviceDirVariable = "PDA_DEVICE_DIR";
        readonly string m_root;

        public RAPI()
        {
            m_root = Environment.GetEnvironmentVariable(DeviceDirVariable);
            if (string.IsNullOrEmpty(m_root))
                throw new RAPIException("No device connection: " + DeviceDirVariable + " is not set.");
        }

        public bool DevicePresent => Directory.Exists(m_root);

        public bool Connected { get; private set; }

        public void Connect(bool waitForInit = true, int timeoutSeconds = -1) => Connected = DevicePresent;

        public void Disconnect() => Connected = false;

        public bool DeviceFileExists(string remoteFileName)
        {
            string path = DevicePath(remoteFileName);
            return File.Exists(path) || Directory.Exists(path);
        }

        public void CreateDeviceDirectory(string remoteDirName) => Do(() => Directory.CreateDirectory(DevicePath(remoteDirName)));

        public void DeleteDeviceFile(string remoteFileName) => Do(() => File.Delete(DevicePath(remoteFileName)));

        public void CopyFileToDevice(string localFileName, string remoteFileName, bool overwrite = false)
            => Do(() => File.Copy(localFileName, DevicePath(remoteFileName), overwrite));

        public void CopyFileFromDevice(string localFileName, string remoteFileName, bool overwrite = false)
            => Do(() => File.Copy(DevicePath(remoteFileName), localFileName, overwrite));

        /// <summary>The device's programs do not run on this PC: the program file must be on the device, and
        /// whatever it would write there has to be put into the device folder by the device side.</summary>
        public void CreateProcess(string applicationName)
        {
            if (!File.Exists(DevicePath(applicationName)))
                throw new RAPIException("The device has no file " + applicationName);
        }

        string DevicePath(string remote)
        {
            if (!Connected)
                throw new RAPIException("The device is not connected.");
            string path = m_root;
            foreach (string part in remote.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
                path = Path.Combine(path, part);
            return path;
        }

        static void Do(Action action)
        {
            try { action(); }
            catch (IOException e) { throw new RAPIException(e.Message, e); }
            catch (UnauthorizedAccessException e) { throw new RAPIException(e.Message, e); }
        }
    }
}
