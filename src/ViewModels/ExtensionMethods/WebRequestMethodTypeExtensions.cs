/*
 * Turns an enum value into an HttpMethod by upper-casing its name, so a member named Post gives
 * POST.
 */
using System.Net.Http;
using BackendService.Contracts.Enums.RunProgramSettings;

namespace ViewModels.ExtensionMethods
{
    public static class WebRequestMethodTypeExtensions
    {
        public static HttpMethod ToHttpMethod(this WebRequestMethodType method)
        {
            return new HttpMethod(method.ToString().ToUpperInvariant());
        }
    }
}
