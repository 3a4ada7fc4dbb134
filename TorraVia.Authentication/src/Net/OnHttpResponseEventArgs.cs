/*
 * Carries the outcome of an HTTP response: the body text and a flag for whether it failed, both
 * set by the constructor and writable afterwards through plain properties.
 */
namespace TorraVia.Authentication.Net
{
    public class OnHttpResponseEventArgs
    {
        private string responseBody;
        private bool error;

        public string ResponseBody
        {
            get
            {
                return this.responseBody;
            }

            set
            {
                this.responseBody = value;
            }
        }

        public bool Error
        {
            get
            {
                return this.error;
            }

            set
            {
                this.error = value;
            }
        }

        /// <summary>
        /// Stores both values as given, with no checks.
        /// </summary>
        public OnHttpResponseEventArgs(string body, bool error)
        {
            this.ResponseBody = body;
            this.Error = error;
        }
    }
}
