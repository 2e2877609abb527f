using System;
using System.Collections.Generic;

namespace HotelBookingEngine
{
    public static class CancelPolicy
    {
        public const string Refundable = "Refundable";
        public const string NonRefundable = "NonRefundable";

        /// <summary>The penalty runs from the supplier's deadline, moved earlier by the agent's PrePaymentDeadline days, until <paramref name="To"/>.</summary>
        public static void getCancelPolicyDeadLine(ref CancelPenaltyType Penalty, Agent Agent, DateTime From, DateTime To, string TraceId, string Supplier, ref List<CancelPenaltyType> Penalties)
        {
            Penalty.Start = From.AddDays(-Agent.PrePaymentDeadline);
            Penalty.End = To;
            Penalties.Add(Penalty);
        }

        /// <summary>No cancellation terms from the supplier: not refundable from now until <paramref name="End"/>.</summary>
        public static void getDefaultCancelPolicy(ref CancelPenaltiesType Policies, DateTime End)
        {
            Policies.CancelPenalties = new CancelPenaltyType[] { new CancelPenaltyType() { Start = DateTime.Now, End = End, AmountPercent = new AmountPercentType() } };
        }

        public static string getCnxPolicy(DateTime DeadLine, int PrePaymentDeadline)
        {
            return DeadLine > DateTime.Now.AddDays(PrePaymentDeadline) ? Refundable : NonRefundable;
        }

        public static string getCnxPolicy(CancelPenaltyType[] Penalties)
        {
            return Penalties != null && Penalties.Length > 0 && Penalties[0].Start > DateTime.Now ? Refundable : NonRefundable;
        }
    }
}
