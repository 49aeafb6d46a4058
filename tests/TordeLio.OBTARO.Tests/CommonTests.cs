/*
 * Unit tests for two shared helpers. The first is ApiResultHelper.GetResult, which folds a success
 * flag, a message, a result list or errors, and paging counts into one result object. The second
 * is the Messenger.Default hub, which hands a sent value only to the handlers registered for that
 * value's type and token.
 */
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Infrastructure;
using Xunit;

namespace TordeLio.OBTARO.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ApiResultHelperFillsSuccessWithResultAndPaging()
        {
            // Five items with limit 2 give 3 pages (5 / 2 rounded up), while Result still holds
            // all five items rather than just the first page.
            var result = ApiResultHelper.GetResult(true, null, (string)null, new List<int> { 1, 2, 3, 4, 5 }, limit: 2);
            Assert.True(result.Success);
            Assert.Equal(StringUtils.MsgSucceeded, result.Message);
            Assert.Equal(5, result.Result.Count);
            Assert.Equal(5, result.ResultCount);
            Assert.Equal(3, result.TotPageCount);
            Assert.Null(result.Errors);
        }

        [Fact]
        public void ApiResultHelperFillsFailureWithErrorsAndNoResult()
        {
            var ex = new InvalidOperationException("boom");
            ex.Data["Route"] = "7";
            // On failure the list passed in is dropped. The exception's message goes under the key
            // Error, next to each entry of its Data.
            var failed = ApiResultHelper.GetResult(false, null, ex, new List<int> { 1 });
            Assert.False(failed.Success);
            Assert.Null(failed.Result);
            Assert.Equal(StringUtils.MsgFailed, failed.Message);
            Assert.Equal(new Dictionary<string, string> { { "Error", "boom" }, { "Route", "7" } }, failed.Errors);

            // The empty string is skipped, and the remaining messages are numbered from 1 without
            // a gap.
            var listed = ApiResultHelper.GetResult(false, "Not saved", new List<string> { "first", "", "second" }, "obj");
            Assert.Equal("Not saved", listed.Message);
            Assert.Equal(new Dictionary<string, string> { { "1", "first" }, { "2", "second" } }, listed.Errors);
        }

        [Fact]
        public void MessengerDeliversByTypeAndToken()
        {
            // Fresh GUID tokens keep these handlers apart from any other handlers registered on
            // the shared Default instance.
            string token = Guid.NewGuid().ToString(), other = Guid.NewGuid().ToString();
            var got = new List<string>();
            Messenger.Default.Register<string>(this, s => got.Add("1:" + s), token);
            Messenger.Default.Register<string>(this, s => got.Add("2:" + s), token);
            Messenger.Default.Register<string>(this, s => got.Add("other:" + s), other);
            Messenger.Default.Register<bool>(this, b => got.Add("bool"), token);

            Messenger.Default.Send("hello", token);
            Messenger.Default.Send(7L, token);

            // Neither the handler of the other token nor the bool handler runs, and no handler
            // takes a long at all; the two handlers of one token run in the order they were
            // registered.
            Assert.Equal(new[] { "1:hello", "2:hello" }, got);
        }
    }
}
