using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

public class VeldeToTests
{
    [Fact]
    public void RefusesDownloadedPatcherWhoseHashDiffers()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        string dataHome = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataHome);

        using (HttpListener listener = new HttpListener())
        {
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Task<HttpListenerContext> request = listener.GetContextAsync();

            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", "VeldeTo.dll");
            startInfo.WorkingDirectory = AppContext.BaseDirectory;
            startInfo.RedirectStandardError = true;
            startInfo.Environment["VELDETO_BASE_URL"] = baseUrl;
            startInfo.Environment["XDG_DATA_HOME"] = dataHome;
            using (Process process = Process.Start(startInfo))
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                Assert.True(request.Wait(30000));
                HttpListenerContext context = request.Result;
                Assert.Equal("/bootstrap/DalvoNoPatcher.exe", context.Request.Url.AbsolutePath);
                Assert.Equal("VeldeTo", context.Request.UserAgent);
                context.Response.OutputStream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                context.Response.Close();

                Assert.True(process.WaitForExit(30000));
                Assert.Equal(1, process.ExitCode);
                Assert.Contains("Não foi possível iniciar o DalvoNo: A assinatura do autopatcher baixado não confere.", error.Result);
            }
        }
        Assert.Empty(Directory.GetFiles(Path.Combine(dataHome, "DalvoNo")));
        Directory.Delete(dataHome, true);
    }

    [Fact]
    public void HashFileGivesLowercaseHexSha256()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "abc");
        MethodInfo hashFile = Assembly.Load("VeldeTo").GetType("VeldeTo")
            .GetMethod("HashFile", BindingFlags.NonPublic | BindingFlags.Static);

        Assert.Equal(
            "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad",
            (string)hashFile.Invoke(null, new object[] { path }));
        File.Delete(path);
    }
}
