using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Microsoft.AspNet.OData.Builder;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.Util.Entities.WebApiSupport
{
    /// <summary>
    /// Helpers of the OData host: the entity sets of the model and error answers.
    /// </summary>
    public static partial class WebApiHelper
    {
        /// <summary>An answer with the status and, as its text and reason, the message.</summary>
        public static HttpResponseMessage MakeMessage(HttpStatusCode status, string message)
        {
            // A null message gives an empty text and the status name as reason.
            return new HttpResponseMessage(status)
            {
                Content = new StringContent(message ?? "", Encoding.UTF8, "text/plain"),
                ReasonPhrase = _Reason(message) ?? status.ToString()
            };
        }

        /// <summary>An error answer to the request (negotiated as the request asks), the message as its reason.</summary>
        public static HttpResponseMessage MakeMessage(HttpStatusCode status, HttpRequestMessage request, string message)
        {
            // CreateErrorResponse picks the format the request negotiated, unlike the plain-text
            // overload.
            var response = request.CreateErrorResponse(status, message ?? "");
            response.ReasonPhrase = _Reason(message) ?? status.ToString();
            return response;
        }

        public static HttpResponseMessage MakeMessage(HttpStatusCode status, HttpRequestMessage request, ModelStateDictionary modelState)
        {
            // One entry per error as "key: message"; a binding exception's message is taken over
            // ErrorMessage. The query runs when string.Join enumerates it.
            var errors = modelState.SelectMany(m => m.Value.Errors.Select(e => m.Key + ": " + (e.Exception != null ? e.Exception.Message : e.ErrorMessage)));
            var response = request.CreateErrorResponse(status, modelState);
            response.ReasonPhrase = _Reason(string.Join("; ", errors)) ?? status.ToString();
            return response;
        }

        /// <summary>The entity set of the schema's class, named like the class; its controller is the class name + "Controller".</summary>
        public static int RegisterToEdmModel<T>(ODataConventionModelBuilder modelBuilder, EntitySchema schema) where T : BaseEntity
        {
            // Returns 1, the number of sets added, so callers can add up the results.
            modelBuilder.EntitySet<T>(schema.ClassName);
            return 1;
        }

        /// <summary>Removes the properties of the classes that the model marks INTERNAL (all but the key); returns how many.</summary>
        public static int FilterInternalProperties(ODataConventionModelBuilder modelBuilder, EntityContext ctx)
        {
            int count = 0;
            // ToList takes a snapshot, because removing properties and bindings changes the
            // collections being iterated.
            foreach (var type in modelBuilder.StructuralTypes.ToList())
            {
                if (!ctx.HasRegisteredSchema(type.ClrType) || !ctx.GetRegisteredSchema(type.ClrType).HasTag(DYNTAGS.INTERNAL))
                    continue;
                // Only properties declared on the class itself; inherited ones stay, and so does
                // the key ID.
                foreach (var property in type.Properties.Where(p => p.PropertyInfo.DeclaringType == type.ClrType && p.Name != "ID").ToList())
                {
                    var navigation = property as NavigationPropertyConfiguration;
                    // The bindings of a navigation property are removed before the property, so no
                    // entity set keeps a binding to a property that is gone.
                    if (navigation != null)
                        foreach (var set in modelBuilder.NavigationSources.Where(n => n.Bindings.Any(b => b.NavigationProperty == navigation)))
                            set.RemoveBinding(navigation);
                    type.RemoveProperty(property.PropertyInfo);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// A reason phrase must be one line: CR and LF become spaces and the text is cut to 200
        /// characters. Null, empty or whitespace gives null, so callers fall back to the status
        /// name.
        /// </summary>
        private static string _Reason(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return null;
            var line = message.Replace("\r", " ").Replace("\n", " ");
            return line.Length > 200 ? line.Substring(0, 200) : line;
        }
    }
}
