// Stand-in for the Unity engine: WWW and WWWForm (legacy web requests).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        public void AddField(string fieldName, string value)
        {
            fields[fieldName] = value;
        }

        public void AddField(string fieldName, int i)
        {
            fields[fieldName] = i.ToString();
        }
    }

    /// <summary>
    /// A POST of the form, answered by the handler the host registered for the URL's host name;
    /// no network. The answer is there from the next frame on; an unknown host is an error.
    /// </summary>
    public class WWW
    {
        readonly int readyFrame;
        readonly string answer;
        readonly string failure;

        public WWW(string url, WWWForm form)
        {
            readyFrame = Time.frameCount + 1;
            var host = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : null;
            if (host == null || !Host.webHandlers.TryGetValue(host, out var handler))
            {
                failure = "Cannot resolve host";
                return;
            }
            try
            {
                answer = handler(url, new Dictionary<string, string>(form.fields));
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
        }

        public bool isDone
        {
            get { return Time.frameCount >= readyFrame; }
        }

        public string error
        {
            get { return isDone ? failure : null; }
        }

        public string text
        {
            get { return isDone && answer != null ? answer : ""; }
        }
    }
}
