// Stand-in for createzip.aspx of the central web application, which is not part of this project.
// Serves GET createzip.aspx?FileName=F&tbname=T at the txtApplication address of the service's
// config file (the one argument) with a zip holding F.sql, a mysqldump of table T of the source
// database that the txtSource* settings name.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Xml;

class CreateZip
{
    static XmlDocument config = new XmlDocument();

    static string getApp(string key)
    {
        return config.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']").Attributes["value"].Value;
    }

    static void Main(string[] args)
    {
        config.Load(args[0]);
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(getApp("txtApplication"));
        listener.Start();
        Console.WriteLine("createzip stand-in listening on " + getApp("txtApplication"));
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            try
            {
                byte[] zip = makeZip(ctx.Request.QueryString["FileName"], ctx.Request.QueryString["tbname"]);
                ctx.Response.ContentType = "application/zip";
                ctx.Response.OutputStream.Write(zip, 0, zip.Length);
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                Console.WriteLine(ex.Message);
            }
            ctx.Response.Close();
        }
    }

    static byte[] makeZip(string fileName, string table)
    {
        ProcessStartInfo start = new ProcessStartInfo("mysqldump", string.Format("-h {0} -P {1} -u {2} {3} \"{4}\"",
            getApp("txtSourceIP"), getApp("txtPortNo"), getApp("txtSourceUsername"), getApp("txtSourceDB"), table));
        start.EnvironmentVariables["MYSQL_PWD"] = getApp("txtSourcePwd");
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        Process p = Process.Start(start);
        string dump = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0)
            throw new Exception("mysqldump failed for " + table);

        MemoryStream ms = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        using (StreamWriter wr = new StreamWriter(zip.CreateEntry(fileName + ".sql").Open()))
        {
            wr.Write(dump);
        }
        return ms.ToArray();
    }
}
