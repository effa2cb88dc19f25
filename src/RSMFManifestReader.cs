/*
 * Turns an RSMF manifest JSON into lists of participants, conversations and events. The manifest
 * comes either from a given stream or from the rsmf_manifest.json entry of a named RSMF file. The
 * three getters share one lazy parse: the first call reads the whole stream once and fills all
 * three lists, and later calls return the cached lists. Each section parser rethrows any failure
 * as RSMFLibraryException naming that section, and Dispose releases the manifest stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Relativity.RSMF
{
	internal class RSMFManifestReader : IRSMFManifestReader
	{
		/// <summary>
		/// Tracks the single parse pass: Open until the first getter runs, ReadManifest while
		/// parsing, and Done afterwards, when ParseManifest returns at once.
		/// </summary>
		private enum ParserState
		{
			Open,
			ReadManifest,
			Done
		}

		private ParserState _State;
		private Stream _ManifestStream;
		private List<RSMFParticipant> _Participants;
		private List<RSMFConversation> _Conversations;
		private List<RSMFEvent> _Events;

		/// <summary>
		/// The stream is read from its current position to its end as the manifest JSON. The reader
		/// owns it: parsing closes it through StreamReader, and Dispose disposes it.
		/// </summary>
		internal RSMFManifestReader(Stream filestream)
		{
			_ManifestStream = filestream;
			_State = ParserState.Open;
		}

		/// <summary>
		/// Opens the named RSMF file through the factory's reader and takes the stream of the
		/// rsmf_manifest.json zip entry; nothing is parsed until a getter is called.
		/// </summary>
		internal RSMFManifestReader(string filename)
		{
			IRSMFFactory factory = new RSMFFactory();
			IRSMFReader rsmfreader = factory.CreateRSMFReader(filename);
			AttachmentInformation MyManifestInfo = new AttachmentInformation("rsmf_manifest.json");
			_ManifestStream = rsmfreader.GetZipAttachment(MyManifestInfo);
			_State = ParserState.Open;
		}

		#region RSMFManifestReader Interface

		/// <summary>
		/// A null list means the manifest is not parsed yet; one parse fills all three lists, so
		/// later calls to any getter skip re-reading.
		/// </summary>
		public List<RSMFParticipant> GetParticipants()
		{
			if (_Participants != null)
				return _Participants;

			ParseManifest();

			return _Participants;
		}

		public List<RSMFConversation> GetConversations()
		{
			if (_Conversations != null)
				return _Conversations;

			ParseManifest();

			return _Conversations;
		}

		public List<RSMFEvent> GetEvents()
		{
			if (_Events != null)
				return _Events;

			ParseManifest();

			return _Events;
		}
		#endregion

		#region Support Methods

		/// <summary>
		/// Sections are parsed in the order participants, conversations, events; if one throws, the
		/// lists after it stay null.
		/// </summary>
		private void ParseManifest()
		{
			if (_State == ParserState.Done)
				return;

			_State = ParserState.ReadManifest;
			// Disposing the StreamReader also closes _ManifestStream, so the stream can be read
			// only once; the Done state keeps a second call from reading it again.
			using (var sr = new StreamReader(_ManifestStream)) {
				string manifestString = sr.ReadToEnd();
				var manifestJson = JObject.Parse(manifestString);

				this._Participants = ParseParticipants(manifestJson);
				this._Conversations = ParseConversations(manifestJson);
				this._Events = ParseEvents(manifestJson);
			}

			_State = ParserState.Done;
		}

		private List<RSMFParticipant> ParseParticipants(JObject manifestJson)
		{
			try {
				List<RSMFParticipant> retParticipants = new List<RSMFParticipant>();
				// A missing participants key gives an empty list instead of an error; a value that
				// is not an array fails the cast and is rethrown as RSMFLibraryException.
				JArray jsonParticipants = (JArray)manifestJson["participants"] ?? new JArray();

				foreach (var participant in jsonParticipants) {
					// A missing id becomes an empty string, while missing display, avatar, email
					// and account_id stay null.
					var id = participant["id"]?.ToString() ?? String.Empty;
					var display = participant["display"]?.ToString();
					var retPart = new RSMFParticipant(id, display) {
						avatar = participant["avatar"]?.ToString(),
						email = participant["email"]?.ToString(),
						account_id = participant["account_id"]?.ToString()
					};

					var custom = participant["custom"];
					if (custom != null) {
						var children = custom.Children();
						// Each custom entry must be a JSON object, and entries lacking name or
						// value are skipped, e.g. [{"name":"dept","value":"HR"},{"name":"x"}] adds
						// only dept=HR.
						foreach (JObject item in children) {
							var name = item["name"];
							var value = item["value"];
							if ((name != null) && (value != null))
								retPart.AddCustomField(name.ToString(), value.ToString());
						}
					}

					retParticipants.Add(retPart);
				}

				return retParticipants;
			}
			catch (Exception ex) {
				throw new RSMFLibraryException("Failed to parse Participants", ex);
			}
		}

		private List<RSMFConversation> ParseConversations(JObject manifestJson)
		{
			try {
				List<RSMFConversation> retConversations = new List<RSMFConversation>();
				JArray jsonConversations = (JArray)manifestJson["conversations"] ?? new JArray();

				foreach (var conv in jsonConversations) {
					var id = conv["id"]?.ToString() ?? string.Empty;
					var display = conv["display"]?.ToString();
					var platform = conv["platform"]?.ToString();
					var type = conv["type"]?.ToString();
					var retConv = new RSMFConversation(id, display, platform, type);

					// A conversation's participants array has no empty default, so a conversation
					// without one makes the whole conversations section fail. Each element is read
					// as a JValue and stored as its string form.
					JArray participants = (JArray)conv["participants"];
					var children = participants.Children();
					foreach (JValue tok in children)
						retConv.IncludeParticipant(tok.ToString());

					retConv.custodian = conv["custodian"]?.ToString();
					retConv.icon = conv["icon"]?.ToString();

					var custom = conv["custom"];
					if (custom != null) {
						children = custom.Children();
						foreach (JObject tok in children) {
							var name = tok["name"];
							var value = tok["value"];
							if ((name != null) && (value != null))
								retConv.AddCustomField(name.ToString(), value.ToString());
						}
					}

					retConversations.Add(retConv);
				}

				return retConversations;
			}
			catch (Exception ex) {
				throw new RSMFLibraryException("Failed to parse Conversations", ex);
			}
		}

		private List<RSMFEvent> ParseEvents(JObject manifestJson)
		{
			try {
				List<RSMFEvent> retEvents = new List<RSMFEvent>();
				// The events array is required, unlike participants and conversations; without it
				// the section fails with "Failed to parse events from manifest".
				JArray jsonEvents = (JArray)manifestJson["events"];

				foreach (var evnt in jsonEvents) {
					var participant = evnt["participant"]?.ToString();
					var tstamp = evnt["timestamp"]?.ToString();
					var convId = evnt["conversation"]?.ToString();

					DateTime? timeStamp = null;
					// DateTime.Parse follows the current culture and throws on text it cannot
					// read, which fails the whole events section; an absent timestamp stays null.
					if (tstamp != null)
						timeStamp = DateTime.Parse(tstamp);

					EventType? evntType = null;
					if (evnt["type"] != null) {
						EventType tmpType;
						// Matching ignores case, and an unknown type leaves evntType null instead
						// of failing.
						if (Enum.TryParse(evnt["type"].ToString(), true, out tmpType))
							evntType = tmpType;
					}

					// deleted is read with ToObject<bool>, so an absent key gives null but a value
					// that cannot convert throws.
					var retEvent = new RSMFEvent(evntType, participant, timeStamp, convId) {
						id = evnt["id"]?.ToString(),
						parent = evnt["parent"]?.ToString(),
						body = evnt["body"]?.ToString(),
						deleted = evnt["deleted"]?.ToObject<bool>(),
						importance = evnt["importance"]?.ToString(),
						direction = evnt["direction"]?.ToString()
					};

					// Parse reactions
					var reactions = evnt["reactions"];
					if (reactions != null) {
						var children = reactions.Children();
						foreach (JObject tok in children) {
							// Every reaction needs a value. count is optional, and text that is
							// not an integer leaves it null, e.g. "3" gives 3 and "many" gives
							// null.
							var value = tok["value"].ToString();
							int? count = null;
							if (tok["count"] != null) {
								int tmpCount;
								if (Int32.TryParse(tok["count"].ToString(), out tmpCount))
									count = tmpCount;
							}

							// Stays null when the participants key is absent, so a reaction with
							// no list differs from one with an empty array.
							List<string> reactParticipants = null;
							var participants = tok["participants"];
							if (participants != null) {
								reactParticipants = new List<string>();
								JArray jsonParticipants = (JArray)tok["participants"];
								children = jsonParticipants.Children();
								foreach (JValue tok2 in children)
									reactParticipants.Add(tok2.ToString());
							}

							var reaction = new RSMFReaction(value, reactParticipants) {
								count = count
							};
							retEvent.AddReaction(reaction);
						}
					}

					// Parse attachments
					var attachments = evnt["attachments"];
					if (attachments != null) {
						var children = attachments.Children();
						foreach (JObject tok in children) {
							// Every attachment needs an id. size goes through ToObject<long>, so
							// an absent size is null and a value that cannot convert throws.
							var id = tok["id"].ToString();
							var display = tok["display"]?.ToString();
							long? size = tok["size"]?.ToObject<long>();
							var attchmnt = new RSMFAttachment(id, display, size);
							retEvent.AddAttachment(attchmnt);
						}
					}

					// Parse edits
					var edits = evnt["edits"];
					if (edits != null) {
						var children = edits.Children();
						foreach (JObject tok in children) {
							var part = tok["participant"]?.ToString();
							var stamp = tok["timestamp"]?.ToString();
							var prev = tok["previous"]?.ToString();
							var newedit = tok["new"]?.ToString();

							// Edit timestamps follow the event rule: absent gives null, and
							// unreadable text fails the section.
							DateTime? dtStamp = null;
							if (stamp != null)
								dtStamp = DateTime.Parse(stamp);

							var edit = new RSMFEdit(part, dtStamp, prev, newedit);
							retEvent.AddEdit(edit);
						}
					}

					// Parse read receipts
					var read_receipts = evnt["read_receipts"];
					if (read_receipts != null) {
						var children = read_receipts.Children();
						foreach (JObject tok in children) {
							var part = tok["participant"]?.ToString();
							var action = tok["action"]?.ToString();
							DateTime? timeVal = null;
							// Read receipt timestamps follow the same rule, while participant and
							// action may be absent and stay null.
							if (tok["timestamp"] != null)
								timeVal = DateTime.Parse(tok["timestamp"].ToString());
							retEvent.AddReadReceipt(new RSMFReadReceipt(part, action, timeVal));
						}
					}

					var custom = evnt["custom"];
					if (custom != null) {
						var children = custom.Children();
						foreach (JObject tok in children) {
							var name = tok["name"];
							var value = tok["value"];
							// Same rule as for participant and conversation custom fields: only
							// entries with both name and value are added.
							if ((name != null) && (value != null))
								retEvent.AddCustomField(name.ToString(), value.ToString());
						}
					}

					retEvents.Add(retEvent);
				}

				return retEvents;
			}
			catch (Exception ex) {
				throw new RSMFLibraryException("Failed to parse events from manifest", ex);
			}
		}

		/// <summary>
		/// Disposes the manifest stream whether or not a parse ran; after a parse the StreamReader
		/// has already closed it.
		/// </summary>
		public void Dispose()
		{
			_ManifestStream.Dispose();
		}
		#endregion

	}
}
