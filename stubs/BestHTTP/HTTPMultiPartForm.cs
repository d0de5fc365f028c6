// Stand-in for BestHTTP's multipart form: a plain replacement that writes multipart/form-data to an HttpWebRequest.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace BestHTTP.Forms
{
    public class HTTPMultiPartForm
    {
        private readonly string boundary = "----" + Guid.NewGuid().ToString("N");
        private readonly MemoryStream body = new MemoryStream();

        public void AddField(string fieldName, string value)
        {
            AddPart("name=\"" + fieldName + "\"", Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// A file part named after its field.
        /// </summary>
        public void AddBinaryData(string fieldName, byte[] content)
        {
            AddPart("name=\"" + fieldName + "\"; filename=\"" + fieldName + "\"\r\nContent-Type: application/octet-stream", content);
        }

        private void AddPart(string disposition, byte[] content)
        {
            Write("--" + boundary + "\r\nContent-Disposition: form-data; " + disposition + "\r\n\r\n");
            body.Write(content, 0, content.Length);
            Write("\r\n");
        }

        private void Write(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            body.Write(bytes, 0, bytes.Length);
        }

        internal void WriteTo(HttpWebRequest request)
        {
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
            using (Stream stream = request.GetRequestStream())
            {
                body.WriteTo(stream);
                stream.Write(end, 0, end.Length);
            }
        }
    }
}
