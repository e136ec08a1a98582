/*
 * Token request and reply bodies: the request sends the TRNApiLogin setting as apiLogin, and the
 * reply yields the token string.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.DrariLin.TRNClient.DTOs
{
    class GetTokenReq
    {
        [JsonProperty("apiLogin")]
        public string ApiLogin { get { return Properties.Settings.Default.TRNApiLogin; } }
    }


    class GetTokenResp
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
