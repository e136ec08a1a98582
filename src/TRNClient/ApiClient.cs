/*
 * Calls a remote HTTP API synchronously and returns parsed replies. GetToken posts the configured
 * API login to the access-token endpoint. GetOrderById and GetPaymentTypes each get a fresh token,
 * send it as a Bearer header and post a JSON body built from the DTO types. All three build the
 * URL from the TRNBaseURL setting, write the body as UTF-8 and deserialize the reply with
 * Newtonsoft.Json. A WebException is logged and turned into a null result, and the closing
 * separator line is logged on every exit through finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LormeDor.Front.DrariLin.TRNClient.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Front.DrariLin.TRNClient {
    /// <summary>
    /// Holds no fields; each call reads the current settings, so a changed base URL or login takes
    /// effect on the next request.
    /// </summary>
    public class ApiClient
    {
        /// <summary>
        /// Returns the token string from the access_token reply, or null when the request fails
        /// with a WebException; its timeout is a fixed 10000 ms, unlike the other two calls.
        /// </summary>
        private string GetToken()
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(Properties.Settings.Default.TRNBaseURL + "/api/1/access_token"));
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = 10000;
                httpWebRequest.ContentType = "application/json";

                var reqStr = JsonConvert.SerializeObject(new GetTokenReq());
                byte[] bytes = Encoding.UTF8.GetBytes(reqStr);

                // The body has to be fully written before GetResponse is called, since that call
                // sends the request and waits for the reply.
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                    requestStream.Write(bytes, 0, bytes.Length);    

                PluginContext.Log.Info("===================================");
                PluginContext.Log.Info("Sended request");
                PluginContext.Log.Info($"URI: {httpWebRequest.RequestUri}");
                // The request body carries the API login and the reply carries the token, so
                // neither body is written to the log here.
                PluginContext.Log.Info("Body: [hidden]");

                string response;
                // GetResponse blocks until the reply arrives or the timeout passes; a timeout or
                // an error status code is raised as a WebException and lands in the catch below.
                using (var webResponse = httpWebRequest.GetResponse())
                using (var reader = new StreamReader(webResponse.GetResponseStream()))
                    response = reader.ReadToEnd();
                var result = JsonConvert.DeserializeObject<GetTokenResp>(response);

                PluginContext.Log.Info("Responce body: [hidden]");

                return result.Token;
            }
            catch(WebException ex)
            {
                PluginContext.Log.Error(ex.Message);
                return null;
            }
            finally
            {
                PluginContext.Log.Info("===================================");
            }
        }
        /// <summary>
        /// Asks for one order by id and returns the first entry of the reply's orders list, or null
        /// when that list is empty or the request fails with a WebException.
        /// </summary>
        public OrderInfo GetOrderById(string orderId)
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(Properties.Settings.Default.TRNBaseURL + "/api/1/deliveries/by_id"));
                httpWebRequest.Method = "POST";
                // The setting is in seconds; with its default of 60 the timeout is 60000 ms.
                httpWebRequest.Timeout = Properties.Settings.Default.TimerDeliveryByIdSecond * 1000;
                httpWebRequest.ContentType = "application/json";

                // GetToken runs here, so each call makes its own token request before its own
                // request is sent.
                httpWebRequest.Headers.Add("Authorization", "Bearer " + GetToken());

                // The single id is wrapped in a list because the request DTO sends orderIds as an
                // array; organizationId comes from the OrgId setting.
                var reqStr = JsonConvert.SerializeObject(new GetOrdersReq(new List<string>() { orderId }));
                byte[] bytes = Encoding.UTF8.GetBytes(reqStr);

                using (Stream requestStream = httpWebRequest.GetRequestStream())
                    requestStream.Write(bytes, 0, bytes.Length);

                PluginContext.Log.Info("===================================");
                PluginContext.Log.Info("Sended request");
                PluginContext.Log.Info($"URI: {httpWebRequest.RequestUri}");
                PluginContext.Log.Info($"Body: {reqStr}");

                string response;
                using (var webResponse = httpWebRequest.GetResponse())
                using (var reader = new StreamReader(webResponse.GetResponseStream()))
                    response = reader.ReadToEnd();
                var result = JsonConvert.DeserializeObject<GetOrdersResp>(response);

                PluginContext.Log.Info($"Responce body: " + response);
                return result.Orders.FirstOrDefault();
            }
            catch (WebException ex)
            {
                PluginContext.Log.Error(ex.Message);
                return null;
            }
            finally
            {
                PluginContext.Log.Info("===================================");
            }
        }
        /// <summary>
        /// Returns the payment types listed for the configured organization, or null on a
        /// WebException; it reuses the same seconds-based timeout setting as GetOrderById.
        /// </summary>
        public List<PaymentType> GetPaymentTypes()
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(Properties.Settings.Default.TRNBaseURL + "/api/1/payment_types"));
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = Properties.Settings.Default.TimerDeliveryByIdSecond * 1000;
                httpWebRequest.ContentType = "application/json";

                httpWebRequest.Headers.Add("Authorization", "Bearer " + GetToken());

                // The request DTO takes no input and serializes to an organizationIds array
                // holding only OrgId.
                var reqStr = JsonConvert.SerializeObject(new GetPaymentsRequest());
                byte[] bytes = Encoding.UTF8.GetBytes(reqStr);

                using (Stream requestStream = httpWebRequest.GetRequestStream())
                    requestStream.Write(bytes, 0, bytes.Length);

                PluginContext.Log.Info("===================================");
                PluginContext.Log.Info("Sended request");
                PluginContext.Log.Info($"URI: {httpWebRequest.RequestUri}");
                PluginContext.Log.Info($"Body: {reqStr}");

                string response;
                using (var webResponse = httpWebRequest.GetResponse())
                using (var reader = new StreamReader(webResponse.GetResponseStream()))
                    response = reader.ReadToEnd();
                var result = JsonConvert.DeserializeObject<GetPaymentsResponse>(response);

                PluginContext.Log.Info($"Responce body: " + response);

                return result.PaymentTypes;
            }
            catch (WebException ex)
            {
                PluginContext.Log.Error(ex.Message);
                return null;
            }
            finally
            {
                PluginContext.Log.Info("===================================");
            }
        }
    }
}
