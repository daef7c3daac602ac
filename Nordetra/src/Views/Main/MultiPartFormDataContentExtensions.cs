/*
 * Extension overloads that attach an HttpContent to a multipart form with a form-data
 * Content-Disposition header. All three public overloads pass to one private method, which sets
 * the optional name and file name and turns each public property of an object into an extra header
 * parameter.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;

namespace Nordetra.Views.Main
{
    public static class MultiPartFormDataContentExtensions
    {
        public static void Add(this MultipartFormDataContent form,
           HttpContent content, object formValues)
        {
            Add(form, content, formValues, null, null);
        }

        public static void Add(this MultipartFormDataContent form,
            HttpContent content, string name, object formValues)
        {
            Add(form, content, formValues, name, null);
        }

        public static void Add(this MultipartFormDataContent form,
            HttpContent content, string name, string fileName, object formValues)
        {
            Add(form, content, formValues, name, fileName);
        }

        private static void Add(this MultipartFormDataContent form,
            HttpContent content, object formValues, string name = null, string fileName = null)
        {
            // The file name goes into both filename and filename*, the RFC 6266 form meant for
            // non-ASCII names.
            var header = new ContentDispositionHeaderValue("form-data")
            {
                Name = name,
                FileName = fileName,
                FileNameStar = fileName
            };

            // Reads every public instance property by reflection; for new { id = 5 }, the header
            // gains the parameter id=5. formValues and each property value must be non-null,
            // because GetType and ToString are called on them.
            var formValueDictionary = formValues.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(formValues));

            foreach (var kvp in formValueDictionary)
            {
                header.Parameters.Add(new NameValueHeaderValue(kvp.Key, kvp.Value.ToString()));
            }

            content.Headers.ContentDisposition = header;

            form.Add(content);
        }
    }
}
