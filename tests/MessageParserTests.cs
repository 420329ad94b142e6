/*
 * Checks the message layers on literal server lines: the tokens MessageLexer yields, MessageParser
 * and MessageFactory building a BrowseEventArgs, and API.parseMessage dropping malformed lines. In
 * these lines commas split fields, braces wrap nested arrays, and doubled double quotes wrap text
 * that contains commas.
 */
using System;
using System.Collections.Generic;
using LodeMediaPlayerDriver;
using LodeMediaPlayerDriver.Message_Parser;
using Xunit;

namespace Tests
{
	/// <summary>Job 17: MessageLexer / MessageTokenizer / MessageParser / MessageFactory on server lines.</summary>
	public class MessageParserTests
	{
		[Fact]
		public void ParsesBrowseLineToItsMessage()
		{
			// The second item covers a quoted name with a comma inside, followed by empty name2
			// and art fields.
			MessageParser p = new MessageParser("~BROWSE,sire://album/a1,3,2,{sire://track/t1,Morning Tide,The Tidewaters - Blue Horizon,http://127.0.0.1:1080/art/a1.jpg,{PLAYABLE,QUEUEABLE,FAVOURITEABLE}},{sire://track/t2,\"\"Salt, Stone\"\",,,{PLAYABLE}}");
			Assert.Equal("~BROWSE", p.command());
			BrowseEventArgs e = new MessageFactory().createBrowseEvent(p);
			Assert.Equal("sire://album/a1", e.parentId);
			Assert.Equal(3, e.total);
			Assert.Equal(2, e.numret);
			Assert.Equal(2, e.items.Length);
			Assert.Equal("sire://track/t1", e.items[0].id);
			Assert.Equal("Morning Tide", e.items[0].name1);
			Assert.Equal("The Tidewaters - Blue Horizon", e.items[0].name2);
			Assert.Equal("http://127.0.0.1:1080/art/a1.jpg", e.items[0].art);
			Assert.Equal(new[] { "PLAYABLE", "QUEUEABLE", "FAVOURITEABLE" }, e.items[0].attributes);
			Assert.Equal(1, e.items[0].isFavouriteable);
			Assert.Equal("Salt, Stone", e.items[1].name1);
			Assert.Equal("", e.items[1].name2);
			Assert.Equal("", e.items[1].art);
			Assert.Equal(new[] { "PLAYABLE" }, e.items[1].attributes);
		}

		/// <summary>Good lines and array bodies: the lexer's tokens, joined by '|'.</summary>
		[Theory]
		[InlineData("~VOLUME,Living Room,40", "~VOLUME|Living Room|40")]
		[InlineData("~NEXTTRACK,Office,", "~NEXTTRACK|Office|")]
		[InlineData("~MESSAGE,Office,\"\"Hello, world\"\"", "~MESSAGE|Office|Hello, world")]
		[InlineData("~ZONES,{Living Room,Kitchen},{Office}", "~ZONES|Living Room,Kitchen|Office")]
		[InlineData("Living Room,Kitchen,Office", "Living Room|Kitchen|Office")]
		[InlineData("a,,b", "a||b")]
		[InlineData("a,b,,,{c,d}", "a|b|||c,d")]
		[InlineData("a,\"\"b,c\"\"", "a|b,c")]
		[InlineData("\"\"a,b\"\",c", "a,b|c")]
		[InlineData("\"\"a,b\"\"", "a,b")]
		public void LexerSplitsLineIntoTokens(string line, string tokens)
		{
			// An array token comes back as its inner text without braces, e.g. {Living
			// Room,Kitchen} gives "Living Room,Kitchen", and that body lexes again like the plain
			// comma row.
			MessageLexer lexer = new MessageLexer(line);
			List<string> l = new List<string>();
			while (lexer.hasNext())
			{
				l.Add(lexer.next().getToken());
			}
			Assert.Equal(tokens, string.Join("|", l));
		}

		/// <summary>A malformed reply makes its factory method give null, so the API raises no event and goes on.</summary>
		[Theory]
		[InlineData("~MUTE,Office,x")]
		[InlineData("~MUTE,Office")]
		[InlineData("~VOLUME,Office")]
		[InlineData("~CURRENTQUEUEITEM,Office,-1")]
		[InlineData("~TRACKPROGRESS,Office,abc,0,0,0:00,0:00,0:00")]
		[InlineData("~TRACK,Office,Album,Artist")]
		[InlineData("~QUEUE,Office,2,{sire://track/t5,Platform Nine")]
		[InlineData("~UNKNOWN,Office,1")]
		public void BrokenLineRaisesNoEvent(string line)
		{
			// The client is never connected; the line goes straight to API.parseMessage, and the
			// handlers only record whether any event is raised.
			LodeClient client = new LodeClient();
			List<object> fired = new List<object>();
			client.fireMuteChangedEvent += (s, e) => fired.Add(e);
			client.fireVolumeChangedEvent += (s, e) => fired.Add(e);
			client.fireCurrentQueueItemChangedEvent += (s, e) => fired.Add(e);
			client.fireTrackProgressChangedEvent += (s, e) => fired.Add(e);
			client.fireTrackChangedEvent += (s, e) => fired.Add(e);
			client.fireQueueEvent += (s, e) => fired.Add(e);
			API api = new API();
			api.setLodeClient(client);
			api.setZone("Office");
			api.parseMessage(line);
			// The rows cover non-numeric, out-of-range, missing, truncated and unknown input, and
			// none of them may raise an event.
			Assert.Empty(fired);
		}
	}
}
