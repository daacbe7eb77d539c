/*
 * Holds the entries and selection behind one book button. StoredEntries and AvailableEntries split
 * Entries by Stored and are computed once on first access, so later changes to Entries are not
 * reflected.
 */
using System.Collections.Generic;
using System.Linq;

namespace ALRIVIK.Spellbook;

public class MagicBookContext
{
    public readonly List<MagicBookEntry> Entries;
    public readonly List<object> SelectedObjects;

    public MagicBookContext(List<MagicBookEntry> entries, List<object> selectedObjects)
    {
        Entries = entries;
        SelectedObjects = selectedObjects;
    }

    public List<MagicBookEntry> StoredEntries => _storedEntries ?? (_storedEntries = Entries.Where(e => e.Stored).ToList());

    public List<MagicBookEntry> AvailableEntries => _availableEntries ?? (_availableEntries = Entries.Where(e => !e.Stored).ToList());

    private List<MagicBookEntry> _storedEntries;
    private List<MagicBookEntry> _availableEntries;
}
