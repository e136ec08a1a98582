/*
 * Request and reply shapes for the payment types call. The request reads OrgId each time it is
 * serialized and sends it as a one-element organizationIds array. The reply lists PaymentType
 * entries with id, name and a deleted flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.DrariLin.TRNClient.DTOs
{
    class GetPaymentsRequest
    {
        [JsonProperty("organizationIds")]
        public List<Guid> OrganizationIds { get { return new List<Guid>() { Properties.Settings.Default.OrgId }; } }

    }

    class GetPaymentsResponse
    {
        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }

        [JsonProperty("paymentTypes")]
        public List<PaymentType> PaymentTypes { get; set; }
    }

    public class PaymentType
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
    }
}
