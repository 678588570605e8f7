/*
 * Immutable positional record holding an entry's date, text, mood and tag ids. The link,
 * attachment paths and section key are optional and default to null.
 */
using System;
using System.Collections.Generic;

namespace Galnovex.Domain.Finance;

public sealed record JournalWriteData(
    DateOnly EntryDate,
    string Title,
    string Content,
    string Mood,
    IReadOnlyList<long> TagIds,
    string LinkType = null,
    long? LinkId = null,
    IReadOnlyList<string> PendingAttachmentPaths = null,
    string SectionKey = null);
