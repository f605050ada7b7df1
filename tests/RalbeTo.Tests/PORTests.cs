/*
 * Exercises POR, which parses stored presence rules and, through Match, returns the rule for a
 * caller address and availability, or null when none applies. Each test builds POR from rule
 * strings and checks the reaction type or value of the returned rule.
 */
using Xunit;

namespace RalbeTo.Tests
{
    /// <summary>
    /// Presence rules as the configuration stores them: availability:"match":reaction:"value".
    /// </summary>
    public class PORTests
    {
        [Fact]
        public void RuleForOwnAvailabilityAndMatchingCallerDecides()
        {
            // Availability 6500 matches Busy here, reaction 3 reads as Forward, and the pattern
            // needs a caller starting with tel:+4144.
            POR objPOR = new POR(new[] { @"6500:""^tel:\+4144"":3:""sip:deputy@example.com""" });

            POR.PORItem objRule = objPOR.Match("tel:+41441234567", POR.PORItem.PORAvailability.Busy);

            Assert.NotNull(objRule);
            Assert.Equal(BusyBehaviorType.Forward, objRule.ReactionType);
            Assert.Equal("sip:deputy@example.com", objRule.Value);
        }

        [Fact]
        public void RuleWithAnEmptyUnquotedValueIsRead()
        {
            // The value field after the last colon is empty and unquoted, yet the rule is still
            // parsed.
            POR objPOR = new POR(new[] { @"6500:""^tel:\+4144"":2:" });

            Assert.Equal(BusyBehaviorType.VoiceMail, objPOR.Match("tel:+41441234567", POR.PORItem.PORAvailability.Busy).ReactionType);
        }

        [Fact]
        public void OtherAvailabilityOrOtherCallerFindsNoRule()
        {
            POR objPOR = new POR(new[] { @"6500:""^tel:\+4144"":1:""""" });

            Assert.Null(objPOR.Match("tel:+41441234567", POR.PORItem.PORAvailability.Free));
            Assert.Null(objPOR.Match("tel:+41311234567", POR.PORItem.PORAvailability.Busy));
        }

        [Fact]
        public void NoneMatchesAnyAvailabilityAndTheFirstRuleWins()
        {
            POR objPOR = new POR(new[]
            {
                @"15500:"".*"":2:""""",
                @"0:""^tel:"":1:""""",
                @"0:"".*"":3:""sip:deputy@example.com"""
            });

            // Away hits the 15500 rule; Free skips it and stops at the first 0 rule; a sip caller
            // with Busy skips both by availability or pattern and reaches the last rule.
            Assert.Equal(BusyBehaviorType.VoiceMail, objPOR.Match("tel:+41441234567", POR.PORItem.PORAvailability.Away).ReactionType);
            Assert.Equal(BusyBehaviorType.Busy, objPOR.Match("tel:+41441234567", POR.PORItem.PORAvailability.Free).ReactionType);
            Assert.Equal(BusyBehaviorType.Forward, objPOR.Match("sip:someone@example.com", POR.PORItem.PORAvailability.Busy).ReactionType);
        }
    }
}
