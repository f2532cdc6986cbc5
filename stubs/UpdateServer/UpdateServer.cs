// Stand-in for the company's update server: a small HTTP server that answers the launcher's
// Updater from a folder holding release.ini (one section per company id) and Setup.exe.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using IniParser;
using IniParser.Model;

namespace UpdateServer
{
    public class UpdateServer
    {
        HttpListener listener = new HttpListener();
        string folder;

        public UpdateServer(string prefix, string folder)
        {
            this.folder = folder;
            listener.Prefixes.Add(prefix);
            listener.Start();
        }

        public static void Main(string[] args)
        {
            UpdateServer server = new UpdateServer(args[0], args[1]);
            Console.WriteLine("Update server on " + args[0] + " serving " + args[1]);
            server.Serve();
        }

        public void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        public void Stop()
        {
            listener.Close();
        }

        void Answer(HttpListenerContext context)
        {
            string name = context.Request.Url.AbsolutePath.Trim('/');
            NameValueCollection query = context.Request.QueryString;
            byte[] body;
            try
            {
                if (name == "requireUpdate") body = Encoding.UTF8.GetBytes(RequireUpdate(query));
                else if (name == "requireInstaller") body = Encoding.UTF8.GetBytes(RequireInstaller());
                else if (name == "requireMD5") body = Encoding.UTF8.GetBytes(MD5Of(query["file"]));
                else if (name == "deleteInstaller")
                {
                    File.Delete(PathOf(query["file"]));
                    body = Encoding.UTF8.GetBytes("0");
                }
                else body = File.ReadAllBytes(PathOf(name));
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 404;
                body = Encoding.UTF8.GetBytes(ex.Message);
            }
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        string RequireUpdate(NameValueCollection query)
        {
            KeyDataCollection company = new FileIniDataParser().ReadFile(PathOf("release.ini"))[query["id"]];
            if (company == null || company["name"] != query["name"] || company["password"] != query["password"]) return "Wrong company id, name or password.";

            foreach (string program in Split(query["programs"]))
            {
                string[] parts = program.Split(':');
                if (company[parts[0]] != null && new Version(company[parts[0]]) > new Version(parts[1])) return "1";
            }
            foreach (string datafile in Split(query["datafiles"]))
            {
                string newest = company[datafile.Split('-')[0]];
                if (newest != null && newest != datafile) return "1";
            }
            return "0";
        }

        string RequireInstaller()
        {
            string name = "Setup-" + Guid.NewGuid().ToString("N") + ".exe";
            File.Copy(PathOf("Setup.exe"), PathOf(name));
            return name;
        }

        string MD5Of(string name)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(PathOf(name)))).Replace("-", "").ToLower();
            }
        }

        static string[] Split(string list)
        {
            return (list ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        string PathOf(string name)
        {
            return Path.Combine(folder, name);
        }
    }
}
