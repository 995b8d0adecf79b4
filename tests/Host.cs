using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace ImageTable.Tests
{
    // builds the control into example/bin and serves example/Default.aspx with example/start
    // on loopback ports of its own
    public class Host : IDisposable
    {
        public readonly string Url;
        private readonly Process _servers;

        public Host()
        {
            var example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example"));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/Default.aspx";

            // the example's start, in a process group of its own to stop it whole
            _servers = Process.Start("setsid", "\"" + example + "/start\" " + port);

            for (int i = 0; ; i++)
            {
                try
                {
                    Get();
                    return;
                }
                catch (WebException) when (i < 120)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public Page Get()
        {
            return new Page(this, new WebClient().DownloadString(Url));
        }

        public Page Post(NameValueCollection form)
        {
            return new Page(this, Encoding.UTF8.GetString(new WebClient().UploadValues(Url, form)));
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM -- -" + _servers.Id).WaitForExit();
        }
    }

    // one rendered example page, and its form posted back
    public class Page
    {
        public readonly string Html;
        private readonly Host _host;

        public Page(Host host, string html)
        {
            _host = host;
            Html = html;
        }

        public string Status { get { return Find("id=\"Status\">([^<]*)"); } }
        public string Picture { get { return Find("id=\"Picture\" src=\"([^\"]*)\""); } }
        public string Ticked { get { return Find("id=\"TickedList\">([^<]*)"); } }

        // the src of each image button of the control
        public string[] Images
        {
            get
            {
                return Regex.Matches(Html, "type=\"image\" name=\"Album\\$\\d+\" id=\"\\w+\" src=\"([^\"]+)\"")
                    .Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            }
        }

        // posts the form back with its hidden fields and text boxes, changed by NAME=value pairs:
        // a button as NAME=text, an image click as NAME.x and NAME.y, a tick as NAME=on
        public Page Post(params string[] fields)
        {
            var form = new NameValueCollection();
            foreach (Match input in Regex.Matches(Html, "<input type=\"(?:hidden|text)\"[^>]*>"))
                form[Attribute(input.Value, "name")] = HttpUtility.HtmlDecode(Attribute(input.Value, "value"));
            foreach (var field in fields)
                form[field.Split('=')[0]] = field.Split('=')[1];
            return _host.Post(form);
        }

        private string Find(string pattern)
        {
            var match = Regex.Match(Html, pattern);
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        private static string Attribute(string input, string name)
        {
            return Regex.Match(input, " " + name + "=\"([^\"]*)\"").Groups[1].Value;
        }
    }
}
