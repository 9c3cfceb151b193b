namespace RendaDex.Media.NetWork
{
    using System.Net;
    using System.Text;

    public class HttpClient
    {
        /// <summary>
        /// Posts the form data (form-urlencoded, UTF-8) and returns the body of the answer.
        /// </summary>
        public string Post(string url, string formData)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(url, formData);
            }
        }
    }
}
