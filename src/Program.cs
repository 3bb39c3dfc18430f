/*
 * Downloads an update zip from a default URL, or from the first argument, into the temp folder,
 * then waits for any running WowStartFile process to exit. It empties the launcher folder,
 * extracts the zip into it, and restarts the launcher. Every path comes from the updater's own
 * location: the launcher folder sits beside the updater's folder under their shared parent.
 */
using System;
using System.Net.Http;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Linq;

class LauncherUpdater
{
    static async Task Main(string[] args)
    {
        string url = "https://updates.example/WowStartFile.zip";
        if (args.Length > 0) url = args[0];
        string tempZipPath = Path.Combine(Path.GetTempPath(), "WowStartFile.zip");

        string updaterPath = Assembly.GetExecutingAssembly().Location;
        string updaterFolder = Path.GetDirectoryName(updaterPath);
        // For example, an updater in C:\Game\Updater gives the root C:\Game and the launcher
        // folder C:\Game\WowStartFile.
        string rootFolder = Directory.GetParent(updaterFolder).FullName;

        string launcherFolder = Path.Combine(rootFolder, "WowStartFile");
        Console.WriteLine($"LauncherUpdater.exe 所在路径: {launcherFolder}");
        
        // 下载更新 ZIP 文件
        await DownloadZipFile(url, tempZipPath);

        using Process process = Process.GetProcessesByName("WowStartFile").FirstOrDefault();
        // Only the first matching process is awaited; if none is running, the update goes ahead at
        // once.
        if (process != null)
        {
            process.WaitForExit();  // 等待进程停止
            Thread.Sleep(2000); // 等它关闭文件
        }

        if (!ExtractAndUpdateLauncher(tempZipPath, launcherFolder))
            return;

        Console.WriteLine("更新完成！启动登陆器...");
        // cmd waits one second, then resolves the relative path from updaterFolder to the sibling
        // launcher folder; the handle is disposed without waiting for the launcher.
        Process.Start(new ProcessStartInfo()
        {
            FileName = "cmd",
            WorkingDirectory = updaterFolder,
            Arguments = "/c timeout /t 1 & start ..\\WowStartFile\\WowStartFile.exe",
            WindowStyle = ProcessWindowStyle.Hidden
        })?.Dispose();
    }

    static async Task DownloadZipFile(string url, string savePath)
    {
        using (HttpClient client = new HttpClient())
        {
            // The whole file is held in memory before writing, and a failed request throws out of
            // Main before any launcher file is touched.
            byte[] fileBytes = await client.GetByteArrayAsync(url);
            await File.WriteAllBytesAsync(savePath, fileBytes);
            Console.WriteLine("ZIP 文件下载完成！");
        }
    }

    static bool ExtractAndUpdateLauncher(string zipFilePath, string targetFolder)
    {
        try
        {
            using Process process = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    WorkingDirectory = AppContext.BaseDirectory,
                    Arguments = $@"/c robocopy /MIR ..\EmptyFolder ""{targetFolder}""",
                    WindowStyle = ProcessWindowStyle.Hidden,
                }
            };
            process.Start();
            process.WaitForExit();
            Console.WriteLine("旧版本文件夹删除");
            // 解压 ZIP 文件到目标文件夹
            ZipFile.ExtractToDirectory(zipFilePath, targetFolder);
            
            Console.WriteLine("解压文件完成！");
            return true;
        }
        catch (Exception ex)
        {
            // Returning false makes Main skip the relaunch, and the finally block still deletes
            // the temp zip on both paths.
            Console.WriteLine("更新失败: " + ex.Message);
            return false;
        }
        finally
        {
            // 删除下载的临时 ZIP 文件
            if (File.Exists(zipFilePath))
                File.Delete(zipFilePath);
        }
    }
}
