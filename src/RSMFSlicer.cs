/*
 * Builds a new RSMF file that holds only the chosen events, their parent chains when enabled, and
 * the participants, conversations and attachments those events refer to. SliceRSMF checks its
 * arguments, then runs three steps in a fixed order. ReadRSMFFile loads the source headers, zip
 * listing, participants, conversations and events into fields. DoSliceActions picks the events and
 * fills the include sets that the later participant, conversation and attachment steps read.
 * CreateNewRSMFFromSliceData writes the chosen attachments and headers and builds the file in
 * memory. Each step times itself into the shared stats object and wraps its errors in
 * RSMFLibraryException.
 */
namespace Relativity.RSMF
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Diagnostics;

	internal class RSMFSlicer : IRSMFSlicer, IDisposable
	{
		private readonly IRSMFFactory _RSMFFactory;
		/// <summary>
		/// In-memory buffer the writer builds the sliced file into. It is rewound and handed to the
		/// sliced-file callback, and it is disposed together with the slicer.
		/// </summary>
		private readonly MemoryStream _WriteStream;
		private readonly IRSMFWriter _Writer;
		private readonly Stream _filestream;

		private IRSMFReader _RSMFReader;
		private Dictionary<string, string> sourceHeaders;
		private List<IAttachmentInformation> zipAttachments;
		private RSMFSliceStatistics stats;
		private List<RSMFParticipant> initialParticipants;
		private List<RSMFConversation> initialConversations;
		private List<RSMFEvent> initialEvents;

		private Stopwatch _stopwatch;

		/// <summary>
		/// Include sets and the conversation map are filled by ExtractEventInfo and recreated on
		/// every SliceRSMF call. The writer and write stream are created once in the constructor
		/// and reused.
		/// </summary>
		private HashSet<string> attachmentsToInclude;
		private HashSet<string> participantsToInclude;
		private HashSet<string> conversationsToInclude;
		/// <summary>
		/// Maps a conversation id to the participants seen in the chosen events of that
		/// conversation. SliceConversations uses this list when all participants are not preserved.
		/// </summary>
		private Dictionary<string, HashSet<string>> participantsInConversations;

		internal RSMFSlicer(Stream filestream)
		{
			_filestream = filestream;
			_RSMFFactory = new RSMFFactory();
			_WriteStream = new MemoryStream();
			_Writer = _RSMFFactory.CreateRSMFWriter(_WriteStream, null, "Relativity");
		}

		/// <summary>
		/// Reports failure through Result false and SliceException instead of throwing. A failure
		/// in any step ends up in the catch block here.
		/// </summary>
		public RSMFSliceResult SliceRSMF(IEnumerable<int> EventIndexes, RSMFSliceOptions Options)
		{
			// Create some state trackers
			RSMFSliceResult result = new RSMFSliceResult();
			result.Stats = stats = new RSMFSliceStatistics();
			_stopwatch = new Stopwatch();

			// Check our arguments quickly
			if (EventIndexes == null)
			{
				result.Result = false;
				result.SliceException = new ArgumentNullException("EventIndexes must contain at least one value. Please select an event to create a slice.");
				return result;
			}
			if (Options == null)
			{
				result.Result = false;
				result.SliceException = new ArgumentNullException("Options must exist.  Please set the options to create a slice.");
				return result;
			}
			// Count() walks the whole sequence, so an empty selection is rejected before the
			// source stream is read.
			if (EventIndexes.Count() < 1)
			{
				result.Result = false;
				result.SliceException = new ArgumentException("EventIndexes must contain at least one value. Please select an event to create a slice.");
				return result;
			}
			try
			{
				// Keep parents by default
				if (!Options.IncludeParentsOfOrphanedEvents.HasValue)
					Options.IncludeParentsOfOrphanedEvents = true;

				// Repeated indexes collapse here. Indexes at or past the event count are never
				// matched, because SliceEvents only tests indexes that exist.
				EventIndexes = EventIndexes.Distinct();
				attachmentsToInclude = new HashSet<string>();
				participantsToInclude = new HashSet<string>();
				conversationsToInclude = new HashSet<string>();
				participantsInConversations = new Dictionary<string, HashSet<string>>();

				// The order of these calls is required. The slice reads the fields loaded here,
				// and the output step reads the include sets the slice fills.
				ReadRSMFFile();
				DoSliceActions(EventIndexes, Options);
				CreateNewRSMFFromSliceData(Options);
				result.Result = true;
			}
			catch (Exception e)
			{
				result.Result = false;
				result.SliceException = e;
			}
			return result;
		}

		private void CreateNewRSMFFromSliceData(RSMFSliceOptions Options)
		{
			try
			{
				_stopwatch.Reset();
				_stopwatch.Start();
				AddAttachmentsToZipAndPerformCallback(Options.AttachmentCallback);
				FinalizeRSMFAndPerformCallback(Options.SlicedFileCallback);
			}
			catch (Exception e)
			{
				throw new RSMFLibraryException("An error occurred creating the new RSMF slice. Please contact your system admin.", e);
			}
			finally
			{
				_stopwatch.Stop();
				stats.AddApmResult("CreateNewRsmfStreamTime", _stopwatch.ElapsedMilliseconds);
			}
		}

		private void DoSliceActions(IEnumerable<int> EventIndexes, RSMFSliceOptions Options)
		{
			try
			{
				_stopwatch.Reset();
				_stopwatch.Start();
				// Value cannot be null here, because SliceRSMF defaults it to true.
				SliceEvents(EventIndexes.ToList(), Options.IncludeParentsOfOrphanedEvents.Value);
				// Participants must run before the attachment count, because participant avatars
				// are added to attachmentsToInclude.
				SliceParticipants(Options.PreserveAllParticipants);
				SliceConversations(Options.PreserveAllParticipants);
				stats.AddAttachment(attachmentsToInclude.Count);
			}
			catch (Exception e)
			{
				throw new RSMFLibraryException("An error occurred slicing the parent file. Please try again. If error persists, have an admin validate the RSMF file.", e);
			}
			finally
			{
				_stopwatch.Stop();
				stats.AddApmResult("DoSliceActionsTime", _stopwatch.ElapsedMilliseconds);
			}
		}

		private void ReadRSMFFile()
		{
			try
			{
				_stopwatch.Reset();
				_stopwatch.Start();
				_RSMFReader = _RSMFFactory.CreateRSMFReader(_filestream);
				sourceHeaders = _RSMFReader.GetHeaders();
				zipAttachments = _RSMFReader.GetZipAttachmentList();
				initialParticipants = _RSMFReader.GetRSMFParticipants();
				initialConversations = _RSMFReader.GetRSMFConversations();
				initialEvents = _RSMFReader.GetRSMFEvents();
			}
			catch (Exception e)
			{
				throw new RSMFLibraryException("An error occured reading the parent RSMF file. Please try again. If error persists, have an admin validate the RSMF file.", e);
			}
			finally
			{
				_stopwatch.Stop();
				stats.AddApmResult("ReadRsmfFileTime", _stopwatch.ElapsedMilliseconds);
			}
		}

		private void SliceEvents(List<int> eventIndexes, bool includeParents)
		{
			List<RSMFEvent> parsedEvents = new List<RSMFEvent>();
			// Chosen events keep their source order, and each one's parents are appended right
			// after it. For example, choosing index 3 whose parent is event 1 gives the list
			// [event 3, event 1].
			for (int i =  0; i < initialEvents.Count; i++)
				if (eventIndexes.Contains(i))
				{
					RSMFEvent evt = initialEvents[i];
					// This skips an event that was already pulled in as the parent of an earlier
					// chosen event, so it is not added twice.
					if (parsedEvents.Find(fe => fe == evt) != null)
						continue;
					parsedEvents.Add(evt);


					// Add this event's resources
					ExtractEventInfo(evt);

					// Find any orphaned events and include them in the slice file
					if(includeParents)
						RecursivelyAddParents(evt, parsedEvents);
				}

			_Writer.AddEvents(parsedEvents);
			stats.AddEvent(parsedEvents.Count);
		}

		private void ExtractEventInfo(RSMFEvent evt)
		{
			if (evt.attachments != null)
			{
				foreach (RSMFAttachment attachment in evt.attachments)
					attachmentsToInclude.Add(attachment.id);
			}
			if (evt.participant != null)
				participantsToInclude.Add(evt.participant);
			if (evt.conversation != null)
			{
				conversationsToInclude.Add(evt.conversation);

				// An entry is created even when the event has no participant, so that
				// SliceConversations still finds the conversation in the map.
				if (!participantsInConversations.ContainsKey(evt.conversation))
					participantsInConversations.Add(evt.conversation, new HashSet<string>());
				if (evt.participant != null)
				{
					HashSet<string> participantsInConvo;
					participantsInConversations.TryGetValue(evt.conversation, out participantsInConvo);
					participantsInConvo.Add(evt.participant);
				}
			}
		}

		/// <summary>
		/// Recursion stops when there is no parent, when the parent id matches no source event, or
		/// when an event with that id is already in the list. That last check also ends a parent
		/// chain that loops back on itself.
		/// </summary>
		private void RecursivelyAddParents(RSMFEvent evt, List<RSMFEvent> allEvents)
		{
			// If this event has a parent
			if (evt.parent != null)
			{
				// Find the parent event
				RSMFEvent parentEvent = initialEvents.Find(targetEvent => targetEvent.id == evt.parent);
				// If the event is valid and we haven't included it yet
				if (parentEvent != null && allEvents.Find(targetEvent => targetEvent.id == evt.parent) == null)
				{
					allEvents.Add(parentEvent);
					ExtractEventInfo(parentEvent);
					RecursivelyAddParents(parentEvent, allEvents);
				}
			}
		}

		private void SliceParticipants(bool preserveAllParticipants)
		{
			foreach (RSMFParticipant participant in initialParticipants)
				if (participantsToInclude.Contains(participant.id) || preserveAllParticipants)
				{
					_Writer.AddParticipant(participant);
					// Stats record the display name when one is present and fall back to the id
					// otherwise.
					if (participant.display!=null)
						stats.AddParticipant(participant.display);
					else
						stats.AddParticipant(participant.id);

					if (participant.avatar != null)
						attachmentsToInclude.Add(participant.avatar);
				}
		}

		private void SliceConversations(bool preserveParticipants)
		{
			foreach (RSMFConversation conversation in initialConversations)
				if (conversationsToInclude.Contains(conversation.id) && participantsInConversations.ContainsKey(conversation.id))
				{
					// The conversation is rebuilt with no participants, so that only the ones
					// added below end up in the output.
					RSMFConversation targetConvo = new RSMFConversation(conversation.id, conversation.display, conversation.platform, conversation.type, null);
					// Preserving copies the full original participant list. Otherwise only
					// participants seen in the chosen events are kept.
					if (preserveParticipants)
						foreach (string participant in conversation.participants)
							targetConvo.IncludeParticipant(participant);
					else
					{
						HashSet<string> participants;
						participantsInConversations.TryGetValue(conversation.id, out participants);
						foreach (string participant in participants)
							targetConvo.IncludeParticipant(participant);
					}
					if (conversation.custom != null)
					{
						foreach(KeyValuePair<string, string> kvp in conversation.custom)
							targetConvo.AddCustomField(kvp.Key, kvp.Value);
					}
					_Writer.AddConversation(targetConvo);
					stats.AddConversation(1);
				}
		}

		private void AddAttachmentsToZipAndPerformCallback(RSMFAttachmentCallback callback = null)
		{
			// Attachments are matched by exact filename against attachment ids and participant
			// avatars. The manifest entry is skipped whatever its case, so it is never copied as
			// an attachment.
			foreach (IAttachmentInformation info in zipAttachments)
				if (!info.Filename.ToLower().Equals("rsmf_manifest.json"))
					if (attachmentsToInclude.Contains(info.Filename))
					{
						_Writer.AddAttachment(_RSMFReader.GetZipAttachment(info), info.Filename, DateTime.Now);
						// The callback gets the filename and a stream obtained from the reader by
						// a separate GetZipAttachment call.
						if (callback != null)
							callback(info.Filename, _RSMFReader.GetZipAttachment(info));
					}
		}

		private void FinalizeRSMFAndPerformCallback(RSMFSlicedFileCallback callback = null)
		{
			// Only three headers are carried over. They are matched without regard to case and
			// written with fixed casing.
			foreach(KeyValuePair<string, string> kvp in sourceHeaders)
			{
				if(kvp.Key.Equals("X-RSMF-Application", StringComparison.OrdinalIgnoreCase))
					_Writer.WriteRSMFHeaderItem("X-RSMF-Application", kvp.Value);
				if (kvp.Key.Equals("X-RSMF-Custodian", StringComparison.OrdinalIgnoreCase))
					_Writer.WriteRSMFHeaderItem("X-RSMF-Custodian", kvp.Value);
				if (kvp.Key.Equals("X-RSMF-EventCollectionID", StringComparison.OrdinalIgnoreCase))
					_Writer.WriteRSMFHeaderItem("X-RSMF-EventCollectionID", kvp.Value);
			}
			_Writer.CreateRSMFFile();
			// The stream is rewound so that the callback reads the finished file from its start.
			_WriteStream.Seek(0, SeekOrigin.Begin);

			if (callback != null)
				callback(_WriteStream);
		}

		public void Dispose()
		{
			// The reader is null when SliceRSMF never reached ReadRSMFFile, which is why
			// null-conditional calls are used.
			_RSMFReader?.Dispose();
			_WriteStream?.Dispose();
			_Writer?.Dispose();
		}
	}
}
