/*
 * Checks that lambdas survive serialization to XML and back by compiling both the original and the
 * copy and comparing their results on sample inputs. RoundTrip writes the tree into a string with
 * the serializer and reads it back. AssertSameResults compiles both trees and compares them input
 * by input. The cases cover operators, captured locals, nulls, chained and overloaded method
 * calls, nullable, enum, Guid and list values, and a node kind that must be refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml;
using ExpressionSerializer;
using Xunit;

namespace Backend.Tests
{
    // Lambdas go to XML and back, and the copy gives the same results as the original.
    public class ExpressionTreeSerializerTests
    {
        static Expression<Func<T, TResult>> RoundTrip<T, TResult>(Expression<Func<T, TResult>> expression)
        {
            StringBuilder xml = new StringBuilder();
            // Disposing the writer flushes it, so the string holds the whole document before it is
            // read back.
            using (XmlWriter writer = XmlWriter.Create(xml))
            {
                ExpressionTreeSerializer.Serialize(expression, writer);
            }
            // The cast fails if the deserialized lambda does not have the same delegate type as
            // the original.
            return (Expression<Func<T, TResult>>)ExpressionTreeSerializer.DeserializeExpression(XmlReader.Create(new StringReader(xml.ToString())));
        }

        static void AssertSameResults<T, TResult>(Expression<Func<T, TResult>> expression, params T[] inputs)
        {
            Func<T, TResult> original = expression.Compile();
            Func<T, TResult> copy = RoundTrip(expression).Compile();
            foreach (T input in inputs)
            {
                Assert.Equal(original(input), copy(input));
            }
        }

        [Fact]
        public void LambdasKeepTheirResults()
        {
            int limit = 3;
            // Worked through: 1 gives false, 3 gives true because 6 is not 8, 4 gives false
            // because 4 * 2 is 8, and 5 gives true.
            AssertSameResults<int, bool>(x => x > 2 && x * 2 != 8, 1, 3, 4, 5);
            AssertSameResults<int, bool>(x => x < limit || x == 10, 1, 3, 10);
            AssertSameResults<string, bool>(s => s.StartsWith("Ea") && s.Length > 4, "Eastern", "East", "Western");
            AssertSameResults<int, string>(x => x % 2 == 0 ? "even" : "odd", 1, 2);
            AssertSameResults<int, bool>(x => !(x > 2), 1, 5);
            AssertSameResults<int, long>(x => -(long)x + 1, 1, 7);
        }

        [Fact]
        public void StaticMembersNullsCallChainsOverloadsAndOperatorMethodsKeepTheirResults()
        {
            string none = null;
            AssertSameResults<string, bool>(s => s == null || s == none || s != string.Empty, null, "", "a");
            AssertSameResults<string, int>(s => s.Substring(1).Length, "ab", "abc");
            // For [1, 2, 3] the plain Where keeps 2 and 3, giving 20, and the indexed overload
            // keeps only index 2, adding 1 for 21; the copy must pick the same overloads.
            AssertSameResults<int[], int>(a => a.Where(v => v > 1).Count() * 10 + a.Where((v, i) => i > 1).Count(), new[] { 1, 2, 3 });
            AssertSameResults<string, bool>(s => s + "x" == "ax", "a", "b");
        }

        [Fact]
        public void NullableEnumGuidAndListConstantsKeepTheirResults()
        {
            int? limit = 3;
            DayOfWeek day = DayOfWeek.Monday;
            Guid id = Guid.NewGuid();
            List<int> ids = new List<int> { 1, 5 };
            // limit is nullable, so the comparison is lifted; 7 fails all three tests, 5 passes
            // through the list and 1 through the limit.
            AssertSameResults<int, bool>(x => x < limit || (DayOfWeek)x == day || ids.Contains(x), 1, 3, 5, 7);
            AssertSameResults<Guid, bool>(g => g == id, id, Guid.Empty);
        }

        [Fact]
        public void UnsupportedNodeIsRefused()
        {
            // The constructor call inside the lambda is expected to make the round trip throw
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => RoundTrip<int, bool>(x => new DateTime(x, 1, 1).Year > 2000));
        }
    }
}
