/*
 * Maps the JSON reply of the deliveries by-id call: the response wraps a list of OrderInfo, each
 * with its id, creation status, error message and the order itself with its type and payments.
 * Newtonsoft.Json matches properties by the JsonProperty names, so those strings must equal the
 * reply's keys.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.DrariLin.TRNClient.DTOs
{
    public class GetOrdersResp
    {
        [JsonProperty("organizationId")]
        public string OrganizationId { get; set; }

        [JsonProperty("orders")]
        public List<OrderInfo> Orders { get; set; }

    }

    public class OrderInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("creationStatus")]
        public string CreationStatus { get; set; }

        [JsonProperty("errorInfo")]
        public ErrorInfo ErrorInfo { get; set; }

        [JsonProperty("order")]
        public Order Order { get; set; }

    }

    public class ErrorInfo
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    public class Order
    {
        [JsonProperty("payments")]
        public Payment[] Payments { get; set; }

        [JsonProperty("orderType")]
        public OrderType OrderType { get; set; }
    }

    public class Payment
    {
        [JsonProperty("paymentType")]
        public PaymentType PaymentType { get; set; }

        /// <summary>
        /// Parsed as decimal, so amounts keep their exact decimal digits.
        /// </summary>
        [JsonProperty("sum")]
        public decimal Sum { get; set; }
    }

    public class OrderType
    {
        /// <summary>
        /// Parsed as Guid, so a value that is not a GUID string makes deserialization throw.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("orderServiceType")]
        public string OrderServiceType { get; set; }
    }

}
