// Stand-in of the Unity engine's WWWForm, written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    // Sent as multipart/form-data once binary data is added, else as application/x-www-form-urlencoded.
    public class WWWForm
    {
        class Field { public string name, fileName, mimeType; public byte[] data; }

        readonly List<Field> fields = new List<Field>();
        readonly string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");
        bool containsFiles;

        // The headers for posting the form, made anew on each read: a header added to the copy is not sent.
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", contentType } };

        public void AddField(string fieldName, string value) =>
            fields.Add(new Field { name = fieldName, data = Encoding.UTF8.GetBytes(value ?? "") });

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            containsFiles = true;
            fields.Add(new Field
            {
                name = fieldName,
                data = contents ?? Array.Empty<byte>(),
                fileName = fileName ?? fieldName + ".dat",
                mimeType = mimeType ?? "application/octet-stream",
            });
        }

        public string contentType => containsFiles
            ? "multipart/form-data; boundary=\"" + boundary + "\""
            : "application/x-www-form-urlencoded";

        public byte[] data
        {
            get
            {
                var body = new MemoryStream();
                void Put(string s) { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
                if (!containsFiles)
                {
                    for (int i = 0; i < fields.Count; i++)
                        Put((i > 0 ? "&" : "") + WebUtility.UrlEncode(fields[i].name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(fields[i].data)));
                    return body.ToArray();
                }
                foreach (Field f in fields)
                {
                    Put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    if (f.fileName != null) Put("; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType);
                    else Put("\r\nContent-Type: text/plain; charset=\"utf-8\"");
                    Put("\r\n\r\n");
                    body.Write(f.data, 0, f.data.Length);
                    Put("\r\n");
                }
                Put("--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }
    }
}
