/*
 * Each path maps to one shared instance, matched case-insensitively. States load once from the
 * JSON file in the constructor, and Set only changes memory and restarts a 400 ms timer. The
 * timer, or an explicit Flush, then writes the whole map to disk under the same lock.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using DraviNia.Models;

namespace DraviNia.Services;

/// <summary>
/// Small local store for the user's place in each conversation, kept as a
/// JSON file beside the chat data.
/// </summary>
public sealed class ConversationScrollStore
{
    private static readonly Dictionary<string, ConversationScrollStore> Stores = new(StringComparer.OrdinalIgnoreCase);

    public static ConversationScrollStore Open(string path)
    {
        lock (Stores)
        {
            // Repeated Open calls for one path return one instance, so two stores never write the
            // same file.
            if (!Stores.TryGetValue(path, out var store))
                Stores[path] = store = new ConversationScrollStore(path);
            return store;
        }
    }
    private readonly string _path;
    private readonly object _gate = new();
    private readonly Dictionary<long, ConversationScrollState> _states;
    private readonly Timer _saveTimer;
    private bool _dirty;

    public ConversationScrollStore(string path)
    {
        _path = path;
        try
        {
            // A missing, unreadable or malformed file, or one holding JSON null, leaves the store
            // empty instead of failing.
            _states = !File.Exists(path)
                ? []
                : JsonSerializer.Deserialize<Dictionary<long, ConversationScrollState>>(File.ReadAllText(path)) ?? [];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            _states = [];
        }
        // Created disabled; Set arms it.
        _saveTimer = new Timer(_ => Flush(), null, Timeout.Infinite, Timeout.Infinite);
    }

    public ConversationScrollState? Get(long conversationId)
    {
        lock (_gate) return _states.GetValueOrDefault(conversationId);
    }

    public void Set(long conversationId, ConversationScrollState state)
    {
        // Id 0 and NaN or infinite offsets are ignored.
        if (conversationId == 0 || !double.IsFinite(state.AnchorTop)
            || !double.IsFinite(state.VerticalOffset)) return;
        lock (_gate)
        {
            _states[conversationId] = state;
            _dirty = true;
            // Each call restarts the countdown, so a burst of scrolling leads to one write 400 ms
            // after the last change.
            _saveTimer.Change(400, Timeout.Infinite);
        }
    }

    public void Flush()
    {
        lock (_gate)
        {
            if (!_dirty) return;
            try
            {
                // The whole map is written to a temporary file and then moved over the real one,
                // so the real file is replaced only after the write has finished.
                File.WriteAllText(_path + ".tmp", JsonSerializer.Serialize(_states));
                File.Move(_path + ".tmp", _path, true);
                // Cleared only after the move succeeds, so a failed save is tried again on the
                // next Flush.
                _dirty = false;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Scroll memory must never disrupt chat usage.
            }
        }
    }
}
