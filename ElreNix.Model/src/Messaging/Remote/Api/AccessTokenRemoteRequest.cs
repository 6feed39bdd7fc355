/*
 * JSON body for the token endpoint, with one constructor per grant. The parameterless constructor
 * sets defaults: license-key grant, licensing scope, the machine name as device identifier and an
 * empty description. Every other constructor chains to it first, so its own assignments override
 * those defaults. The JSON names come from the JsonProperty attributes, not the property names.
 */
using System;
using Newtonsoft.Json;

namespace ElreNix.Model.Messaging.Remote.Api
{
    public class AccessTokenRemoteRequest
    {
        public AccessTokenRemoteRequest()
        {
            GrantType = "license_key";
            Scope = "licensing";
            DeviceId = Environment.MachineName;
            DeviceDescription = string.Empty;
        }

        /// <summary>
        /// Serial grant: maps the serial number to "code", and the request's SecretKey to
        /// client_secret.
        /// </summary>
        public AccessTokenRemoteRequest(SerialActivationRequest serial): this()
        {
            Code = serial.SerialNumber;
            ClientId = serial.ClientId;
            ClientSecret = serial.SecretKey;
        }

		/// <summary>
		/// Password grant: sets user name and password, then nulls scope and both device fields
		/// that the default constructor filled in. Client id and secret are left unset.
		/// </summary>
		public AccessTokenRemoteRequest(CredetialsActivationRequest credentials): this()
        {
            UserName = credentials.UserName;
            Password = credentials.Password;
            GrantType = "password";
            DeviceId = null;
            Scope = null;
            DeviceDescription = null;
        }

       /// <summary>
       /// Token-exchange grant: sends the access token from an earlier credentials response, plus
       /// the app's client id and secret. It keeps the default licensing scope and the machine-name
       /// device identifier.
       /// </summary>
       public AccessTokenRemoteRequest(AccessTokenRemoteResponse credentialsResponse, Applications.ApplicationRequest activationRequest): this()
       {
           Token = credentialsResponse.AccessToken;
           ClientId = activationRequest.ClientId;
           ClientSecret = activationRequest.SecretKey;
            GrantType = "learnhub_token";
        }

        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        [JsonProperty(PropertyName = "grant_type")]
        public string GrantType { get; set; }

        [JsonProperty(PropertyName = "device_identifier")]
        public string DeviceId { get; set; }

        [JsonProperty(PropertyName = "device_description")]
        public string DeviceDescription { get; set; }

        [JsonProperty(PropertyName = "client_secret")]
        public string ClientSecret { get; set; }

        [JsonProperty(PropertyName = "scope")]
        public string Scope { get; set; }

        [JsonProperty(PropertyName = "client_id")]
        public string ClientId { get; set; }

        [JsonProperty(PropertyName = "username")]
        public string UserName { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

    }
}
