/*
 * Shapes a session-token exchange: the request sends channel, two Double amounts and antifraud
 * data, and the response returns only sessionKey.
 */
using System;

namespace PlataformaOnline.ModelsVisa
{
    public class SesionTokenRequest
    {
        public String channel { get; set; }
        public Double amount { get; set; }
        public Double recurrenceMaxAmount { get; set; }
        public Antifraud antifraud { get; set; }
    }

    public class SesionTokenResponse
    {
        public String sessionKey { get; set; }
    }
}
