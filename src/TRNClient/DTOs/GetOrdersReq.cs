/*
 * Request body for the deliveries by-id call, pairing the given order ids with the organization id
 * read from the OrgId setting whenever it is serialized.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.DrariLin.TRNClient.DTOs
{
    class GetOrdersReq
    {
        public GetOrdersReq(List< string> orderIds)
        {
            OrderIds = orderIds;
        }

        [JsonProperty("organizationId")]
        public Guid OrganizationId { get { return Properties.Settings.Default.OrgId; } }

        [JsonProperty("orderIds")]
        public List<string> OrderIds { get; set; }
    }
}
