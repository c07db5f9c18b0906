using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

internal static class VeldeTo
{
    private static readonly string BaseUrl =
        Environment.GetEnvironmentVariable("VELDETO_BASE_URL") ?? "https://patch.gamelauncher.example/";
    private static readonly string PatcherUrl =
        BaseUrl + "bootstrap/DalvoNoPatcher.exe";
    private const string PatcherSha256 =
        "138583490E0860548E925EFC7412EBFCC6F5A6DBAD396AC110BCB321E5BAD1A8";

    [STAThread]
    private static int Main()
    {
        try
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string appDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "DalvoNo");
            Directory.CreateDirectory(appDirectory);

            string patcherPath = Path.Combine(appDirectory, "DalvoNoPatcher.exe");
            string temporaryPath = patcherPath + ".download";

            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.UserAgent] = "VeldeTo";
                client.DownloadFile(PatcherUrl + "?ts=" + DateTime.UtcNow.Ticks, temporaryPath);
            }

            string hash = HashFile(temporaryPath);
            if (!string.Equals(hash, PatcherSha256, StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(temporaryPath);
                throw new InvalidDataException("A assinatura do autopatcher baixado não confere.");
            }

            File.Copy(temporaryPath, patcherPath, true);
            File.Delete(temporaryPath);

            File.WriteAllText(
                Path.Combine(appDirectory, "patcher.ini"),
                "BaseUrl=" + BaseUrl + Environment.NewLine +
                "GameExecutable=dalvono.exe" + Environment.NewLine,
                new UTF8Encoding(false));

            ProcessStartInfo startInfo = new ProcessStartInfo(patcherPath);
            startInfo.WorkingDirectory = appDirectory;
            Process.Start(startInfo);

            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("Não foi possível iniciar o DalvoNo: " + ex.Message);
            return 1;
        }
    }

    private static string HashFile(string path)
    {
        using (SHA256 sha = SHA256.Create())
        using (FileStream stream = File.OpenRead(path))
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte item in sha.ComputeHash(stream))
            {
                builder.Append(item.ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
