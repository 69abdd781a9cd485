// Stand-in for UnityEngine.WWW, WWWForm and Ping: System.Net for http/https, files for file://; done when first looked at (not Unity's code).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        readonly Task request;
        byte[] data;
        string failure;

        public WWW(string url) : this(url, (byte[])null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data)
        {
        }

        WWW(string url, byte[] postData)
        {
            this.url = url;
            threadPriority = ThreadPriority.Normal;
            request = Task.Run(() => Fetch(postData));
        }

        /// <summary>
        /// Version and crc are ignored and nothing is cached, so every call downloads again, unlike
        /// Unity's cache.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            return new WWW(url);
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        void Fetch(byte[] postData)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    data = File.ReadAllBytes(new Uri(url).LocalPath);
                    return;
                }
                if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    failure = "Unsupported URL";
                    return;
                }
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = 10000;
                if (postData != null)
                {
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    using (Stream body = req.GetRequestStream()) body.Write(postData, 0, postData.Length);
                }
                using (WebResponse resp = req.GetResponse()) data = ReadAll(resp);
            }
            catch (WebException e)
            {
                HttpWebResponse resp = e.Response as HttpWebResponse;
                if (resp != null)
                {
                    failure = (int)resp.StatusCode + " " + resp.StatusDescription;
                    data = ReadAll(resp);
                    resp.Close();
                }
                else
                {
                    failure = e.Message;
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
        }

        static byte[] ReadAll(WebResponse resp)
        {
            using (Stream s = resp.GetResponseStream())
            using (MemoryStream m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        void Wait()
        {
            request.Wait();
        }

        public string url { get; private set; }
        /// <summary>
        /// The priority is stored but changes nothing about how the request runs.
        /// </summary>
        public ThreadPriority threadPriority { get; set; }

        /// <summary>
        /// Reading isDone or progress blocks until the request ends and then always gives true or
        /// 1, whereas Unity's return false and a partial fraction at once while the download is
        /// still running.
        /// </summary>
        public bool isDone { get { Wait(); return true; } }
        public float progress { get { Wait(); return 1f; } }
        public string error { get { Wait(); return failure; } }
        public byte[] bytes { get { Wait(); return data ?? new byte[0]; } }

        public string text
        {
            get
            {
                Wait();
                if (data == null) return "";
                string s = Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public Texture2D texture
        {
            get
            {
                Wait();
                Texture2D t = new Texture2D(2, 2);
                if (data != null) t.LoadImage(data);
                return t;
            }
        }

        // A downloaded file is read as a bundle in the AssetBundle stand-in's text layout.
        public AssetBundle assetBundle
        {
            get
            {
                Wait();
                return failure == null ? new AssetBundle(text) : null;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, so a running request still goes on to its end, unlike
        /// Unity, which aborts the download.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class WWWForm
    {
        readonly StringBuilder body = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0) body.Append('&');
            body.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value));
        }

        public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
    }

    public sealed class Ping
    {
        readonly Task request;
        bool replied;

        public Ping(string address)
        {
            request = Task.Run(() =>
            {
                try
                {
                    using (System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping())
                    {
                        replied = p.Send(address, 2000).Status == System.Net.NetworkInformation.IPStatus.Success;
                    }
                }
                catch (Exception)
                {
                    replied = false;
                }
            });
        }

        public bool isDone
        {
            get
            {
                request.Wait();
                return replied;
            }
        }
    }
}
