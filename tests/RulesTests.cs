/*
 * Checks the plain rules behind the supplier jobs using fixed inputs, with no network or database.
 * It covers board-name mapping to master codes, penalty dates and refundability, credential lookup
 * by supplier code, and room-combination matching. The assembly attribute below applies to every
 * test class in the assembly.
 */
using Core;
using HotelBookingEngine;
using HotelSources;
using System;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    public class RulesTests
    {
        [Fact]
        public void BoardNamesMapToUpperCaseMasterCodes()
        {
            // Spelling variants, hyphens and trailing words each map to one two-letter code. A
            // name that matches none, such as Lunch and dinner, comes back unchanged and is not a
            // master code.
            Assert.Equal("RO", MapHotelBoardBasis.GetMappedBoardBasis("Accommodation Only"));
            Assert.Equal("RO", MapHotelBoardBasis.GetMappedBoardBasis("Room Only"));
            Assert.Equal("BB", MapHotelBoardBasis.GetMappedBoardBasis("Bed and breakfast"));
            Assert.Equal("HB", MapHotelBoardBasis.GetMappedBoardBasis("Half-board"));
            Assert.Equal("HB", MapHotelBoardBasis.GetMappedBoardBasis("Half Board - Dinner"));
            Assert.Equal("FB", MapHotelBoardBasis.GetMappedBoardBasis("Full-board with drinks"));
            Assert.Equal("AI", MapHotelBoardBasis.GetMappedBoardBasis("All-inclusive"));
            Assert.Equal("AI", MapHotelBoardBasis.GetMappedBoardBasis("All Inclusive soft"));
            Assert.Equal("Lunch and dinner", MapHotelBoardBasis.GetMappedBoardBasis("Lunch and dinner"));
            Assert.True(MapHotelBoardBasis.IsMasterBoardBasis("HB"));
            Assert.False(MapHotelBoardBasis.IsMasterBoardBasis("Lunch and dinner"));
        }

        [Fact]
        public void PenaltyStartsTheAgentsDaysBeforeTheSuppliersDeadline()
        {
            CancelPenaltyType penalty = new CancelPenaltyType();
            List<CancelPenaltyType> penalties = new List<CancelPenaltyType>();
            DateTime to = new DateTime(2030, 5, 20);
            // A supplier deadline of 10 May minus the agent's PrePaymentDeadline of 3 days gives a
            // start of 7 May. End takes the to date, and the same penalty object is appended to
            // the list passed by ref.
            CancelPolicy.getCancelPolicyDeadLine(ref penalty, new Agent() { PrePaymentDeadline = 3 }, new DateTime(2030, 5, 10), to, "trace", "Veturis", ref penalties);
            Assert.Equal(new DateTime(2030, 5, 7), penalty.Start);
            Assert.Equal(to, penalty.End);
            Assert.Same(penalty, Assert.Single(penalties));
        }

        [Fact]
        public void DefaultPolicyIsNotRefundableUntilTheEnd()
        {
            CancelPenaltiesType policies = new CancelPenaltiesType();
            DateTime end = DateTime.Today.AddDays(30);
            // The default adds one penalty ending at the given date with an amount set, and
            // getCnxPolicy on that list reports it as non-refundable.
            CancelPolicy.getDefaultCancelPolicy(ref policies, end);
            CancelPenaltyType penalty = Assert.Single(policies.CancelPenalties);
            Assert.Equal(end, penalty.End);
            Assert.NotNull(penalty.AmountPercent);
            Assert.Equal(CancelPolicy.NonRefundable, CancelPolicy.getCnxPolicy(policies.CancelPenalties));
        }

        [Fact]
        public void CnxPolicyIsRefundableOnlyWhileTheDeadlineIsAhead()
        {
            // With the same 2, a date five days ahead is refundable but one day ahead is not, and
            // DateTime.MinValue counts as non-refundable. The list overload goes by penalty Start:
            // a future start is refundable and a past one is not.
            Assert.Equal(CancelPolicy.Refundable, CancelPolicy.getCnxPolicy(DateTime.Now.AddDays(5), 2));
            Assert.Equal(CancelPolicy.NonRefundable, CancelPolicy.getCnxPolicy(DateTime.Now.AddDays(1), 2));
            Assert.Equal(CancelPolicy.NonRefundable, CancelPolicy.getCnxPolicy(DateTime.MinValue, 2));
            Assert.Equal(CancelPolicy.Refundable, CancelPolicy.getCnxPolicy(new[] { new CancelPenaltyType() { Start = DateTime.Now.AddDays(1) } }));
            Assert.Equal(CancelPolicy.NonRefundable, CancelPolicy.getCnxPolicy(new[] { new CancelPenaltyType() { Start = DateTime.Now.AddDays(-1) } }));
        }

        [Fact]
        public void CredentialsComeFromTheSuppliersMappingOnly()
        {
            string user = null, password = null, miscellaneous = null;
            List<AgentSupplierMapping> mappings = new List<AgentSupplierMapping>() { new AgentSupplierMapping() { SupplierCode = "HB", UserName = "other" } };
            // Only a mapping whose SupplierCode equals the requested code counts. Without one, the
            // call returns false and leaves the refs null; a match copies user, password and
            // Miscellaneous exactly as stored.
            Assert.False(Credentials.getCredentials(mappings, ref user, ref password, ref miscellaneous, "trace", "VET"));
            Assert.Null(user);
            mappings.Add(new AgentSupplierMapping() { SupplierCode = "VET", UserName = "u", Password = "p", Miscellaneous = "a$b" });
            Assert.True(Credentials.getCredentials(mappings, ref user, ref password, ref miscellaneous, "trace", "VET"));
            Assert.Equal(new[] { "u", "p", "a$b" }, new[] { user, password, miscellaneous });
        }

        [Fact]
        public void SameRoomCombinationComparesAdultsAndChildCounts()
        {
            // Equal adult counts match whatever the child ages. One side with an age and the other
            // without does not match, differing counts do not match, and a call with no rooms
            // returns false.
            Assert.True(Veturis.IsSameRoomCombination(new GuestCountType() { Count = "2", Age = "5" }, new GuestCountType() { Count = "2", Age = "9" }));
            Assert.False(Veturis.IsSameRoomCombination(new GuestCountType() { Count = "2", Age = "5" }, new GuestCountType() { Count = "2" }));
            Assert.False(Veturis.IsSameRoomCombination(new GuestCountType() { Count = "2" }, new GuestCountType() { Count = "1" }));
            Assert.False(Veturis.IsSameRoomCombination());
        }
    }
}
