/*
 * Top-level authorization request that groups channel, capture type and a countable flag with
 * nested order, card holder, recurrence, antifraud and sponsored objects, all settable and
 * serialized as they are.
 */
using System;
using System.Web;

namespace PlataformaOnline.ModelsVisa
{
    public class AuthorizationRequest
    {
        public String channel { get; set; }
        public String captureType { get; set; }
        public Boolean countable { get; set; }
        public Order order { get; set; }
        public CardHolder cardHolder { get; set; }
        public Recurrence recurrence { get; set; }
        public Antifraud antifraud { get; set; }
        public Sponsored sponsored { get; set; }
    }
}
