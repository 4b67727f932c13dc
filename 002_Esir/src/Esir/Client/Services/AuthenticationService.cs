/*
 * Keeps track of the signed-in user on the client. Initialize reloads the user from local storage
 * under the "_user" key. LogIn posts the credentials as JSON and keeps the returned AppUser both
 * in the property and in local storage. Logout clears both and sends the browser to the login
 * page. Requests are built by CreateRequest and sent through SendRequest, which passes each
 * response to HandleErrors so that a non-success status throws before any body is read.
 */
using Esir.Api;
using Esir.Api.User;
using Microsoft.AspNetCore.Components;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Esir.Client.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        private readonly HttpClient _HttpClient;
        private readonly ILocalStorageService _LocalStorageService;
        /// <summary>
        /// Response bodies are read case-insensitively, and enum values are read from their string
        /// names.
        /// </summary>
        private readonly JsonSerializerOptions _JsonSerializationOptions;
        private NavigationManager _NavigationManager;

        /// <summary>
        /// Null until Initialize or LogIn sets it, and set back to null by Logout.
        /// </summary>
        public AppUser? AppUser { get; private set; }
        private readonly string _User = "_user";

        public AuthenticationService(HttpClient httpClient, ILocalStorageService localStorageService, NavigationManager navigationManager)
        {
            _HttpClient = httpClient;
            _LocalStorageService = localStorageService;
            _NavigationManager = navigationManager;
            _JsonSerializationOptions = new()
            {
                PropertyNameCaseInsensitive = true
            };
            _JsonSerializationOptions.Converters.Add(new JsonStringEnumConverter());
        }

        /// <summary>
        /// Call this before reading AppUser so that a user saved by an earlier LogIn is loaded
        /// again.
        /// </summary>
        public async Task Initialize()
        {
            AppUser = await _LocalStorageService.GetItem<AppUser>(_User);
        }

        public async Task LogIn(User userLogin)
        {
            var request = CreateRequest(HttpMethod.Post, "user/Login", userLogin);
            AppUser = await SendRequest<AppUser>(request);
            await _LocalStorageService.SetItem(_User, AppUser);
        }

        /// <summary>
        /// The status is checked first, so deserialization runs only on a success response. The
        /// response is disposed after its body has been read.
        /// </summary>
        private async Task<T?> SendRequest<T>(HttpRequestMessage request)
        {
            using var response = await _HttpClient.SendAsync(request);
            await HandleErrors(response);
            return await response.Content.ReadFromJsonAsync<T>(_JsonSerializationOptions);
        }

        private async Task<HttpResponseMessage> SendRequest(HttpRequestMessage request)
        {
            using var response = await _HttpClient.SendAsync(request);
            await HandleErrors(response);
            return response;
        }

        /// <summary>
        /// A null model gives a request with no body. Otherwise the model is serialized with
        /// default options, not the case-insensitive options used for reading.
        /// </summary>
        private HttpRequestMessage CreateRequest(HttpMethod method, string uri, User? model)
        {
            var request = new HttpRequestMessage(method, uri);
            if (model != null)
            {
                request.Content = new StringContent(JsonSerializer.Serialize(model), Encoding.UTF8, "application/json");
            }
            return request;
        }

        public async Task Register(User userToRegister)
        {
            var request = CreateRequest(HttpMethod.Post, "User/CreateUser", userToRegister);
            var response = await SendRequest(request);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new Exception("Registration failed");
            }
        }

        private async Task HandleErrors(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // Any non-success status throws with the server's error message and details, or
                // the raw response body when it is not an EsirErrorResponse.
                throw new Exception(EsirApiCalls.ErrorMessage(await response.Content.ReadAsStringAsync()));
            }
        }

        public async Task Logout()
        {
            AppUser = null;
            await _LocalStorageService.RemoveItem(_User);
            // forceLoad is false, so the app stays loaded instead of the page reloading.
            _NavigationManager.NavigateTo("/login", false, false);
        }
    }


}
