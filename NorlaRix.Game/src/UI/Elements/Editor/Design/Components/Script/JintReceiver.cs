/*
 * Connects a Jint-run design script to the editor. The lowercase methods called from the script
 * load more script files from the project folder and pass their source to OnJSExecution, or send
 * coloured messages to OnLog. Both loaders resolve paths against the folder given to the
 * constructor and refuse any path that leaves that folder or does not exist. debug turns any JS
 * value into text, walking objects and iterables through GetObjectTree and GetFinalObjectType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;
using Newtonsoft.Json;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using NorlaRix.Common.Constants;
using NorlaRix.Game.Models.Design;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Script;

public class JintReceiver
{
    public BeatmapDesign Design { get; } = new BeatmapDesign();
    public event Action<string, Colour4>? OnLog;
    public event Action<string>? OnJSExecution;
    
    private readonly string _folder;
    private readonly BindableDouble _audioTime;

    /// <summary>
    /// Full paths already run through requireUsing, compared as exact strings. The main script is
    /// added up front, so requiring it again does not run it a second time.
    /// </summary>
    private readonly List<string> _requiredFiles;
    
    public JintReceiver(string folder, BindableDouble audioTime)
    {
        _folder = folder;
        _audioTime = audioTime;
        _requiredFiles = [Path.Combine(folder, ScriptDesignEditor.MAIN_SCRIPT)];
    }

    [UsedIn(Modules.SCRIPT, false)]
    // ReSharper disable once InconsistentNaming
    public void require(string path)
    {
        // Unlike requireUsing, the path is used as given and the file runs on every call. A rooted
        // path replaces the folder in Path.Combine, and IsInsideFolder then rejects it if it lies
        // outside.
        var fullPath = Path.Combine(_folder, path);
        
        if (!IsInsideFolder(fullPath))
        {
            OnLog?.Invoke($"file {fullPath} is outside the project folder", Colour4.Red);
            return;
        }
        
        if (!File.Exists(fullPath))
        {
            OnLog?.Invoke($"file {fullPath} does not exist", Colour4.Red);
            return;
        }
        
        var src = File.ReadAllText(fullPath);
        OnJSExecution?.Invoke(src);
    }
    
    [UsedIn(Modules.SCRIPT, false)]
    // ReSharper disable once InconsistentNaming
    public void requireUsing(string path)
    {
        // remove the leading slash if it exists
        path = path.TrimStart('/');
        // replace all '/' with the directory separator for this operating system
        path = path.Replace('/', Path.DirectorySeparatorChar);
        // combine the main folder with the path
        var fullPath = Path.Combine(_folder, path);
        
        if (!IsInsideFolder(fullPath))
        {
            OnLog?.Invoke($"file {fullPath} is outside the project folder", Colour4.Red);
            return;
        }
        
        if (!File.Exists(fullPath))
        {
            OnLog?.Invoke($"file {fullPath} does not exist", Colour4.Red);
            return;
        }
        
        // This is logged before the duplicate check, so a repeated call still logs the message but
        // does not run the file again.
        OnLog?.Invoke($"Requiring file: {fullPath}", Colour4.White);
        
        // check if the file has already been required
        if (_requiredFiles.Contains(fullPath))
            return;
        
        _requiredFiles.Add(fullPath);
        
        var src = File.ReadAllText(fullPath);
        OnJSExecution?.Invoke(src);
    }

    [UsedIn(Modules.SCRIPT, false)]
    // ReSharper disable once InconsistentNaming
    public void log(string message)
    {
        OnLog?.Invoke(message, Colour4.White);
    }
    
    [UsedIn(Modules.SCRIPT, false)]
    // ReSharper disable once InconsistentNaming
    public void debug(JsValue obj)
    {
        OnLog?.Invoke(GetJsValueString(obj), Colour4.Pink);
    }

    public double GetTrackLength()
    {
        // Track length is the bindable's MaxValue, not its current time.
        return _audioTime.MaxValue;
    }

    private bool IsInsideFolder(string fullPath)
    {
        // An empty folder means the current working directory.
        var root = Path.GetFullPath(string.IsNullOrEmpty(_folder) ? "." : _folder);
        var relative = Path.GetRelativePath(root, Path.GetFullPath(fullPath));
        // For example, root /proj and file /proj/../x.js give "../x.js", which is rejected. On
        // Windows, a file on another drive gives a rooted relative path, which is also rejected.
        return relative != ".."
               && !relative.StartsWith(".." + Path.DirectorySeparatorChar)
               && !Path.IsPathRooted(relative);
    }
    
    protected string GetJsValueString(JsValue obj)
    {
        // Strings are quoted. Objects become indented JSON with carriage returns removed, so lines
        // end in \n only. An unknown type throws.
        return obj.Type switch
        {
            Jint.Runtime.Types.Boolean => obj.AsBoolean().ToString(),
            Jint.Runtime.Types.Number => obj.AsNumber().ToString(),
            Jint.Runtime.Types.String => $"\"{obj.AsString()}\"",
            Jint.Runtime.Types.Object => JsonConvert.SerializeObject(GetObjectTree(obj.AsObject()), Formatting.Indented).Replace("\r", string.Empty),
            Jint.Runtime.Types.Undefined => "undefined",
            Jint.Runtime.Types.Null => "null",
            Jint.Runtime.Types.Symbol => obj.ToString(),
            Jint.Runtime.Types.Empty => "empty",
            Jint.Runtime.Types.BigInt => obj.AsNumber().ToString(),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
    
    protected Dictionary<object, object?> GetObjectTree(ObjectInstance obj)
    {
        var keys = obj.GetOwnPropertyKeys(Types.String | Types.Symbol);

        // prevent runtime crash if there are too many keys
        if (keys.Count > 50)
            return new Dictionary<object, object?> { { "Object", "Too many keys to display" } };

        var dict = new Dictionary<object, object?>();
        foreach (var key in keys)
        {
            // If reading a key throws a JavaScriptException, for example from a getter, the error
            // is logged and that key is left out.
            try
            {
                var value = GetFinalObjectType(obj.Get(key));
                dict[GetFinalObjectType(key)] = value;
            }
            catch(JavaScriptException e)
            {
                OnLog?.Invoke($"Error getting value for {key}: {e.Message}", Colour4.Red);
            }
        }

        return dict;
    }
    
    protected object? GetFinalObjectType(JsValue value)
    {
        if (value.IsObject())
        {
            var val = value.ToObject();

            // Strings are excluded because they are enumerable as characters. Each item is
            // converted through a new Engine and handled recursively.
            if (val is IEnumerable enumerable and not string)
            {
                var list = new List<object?>();
                list.AddRange(from object? item in enumerable select GetFinalObjectType(JsValue.FromObject(new Jint.Engine(), item)));
                return list;
            }
            // Objects that are not enumerable become nested dictionaries.
            return GetObjectTree(value.AsObject());
        }

        if(value.IsSymbol())
            return value.ToString();

        // Primitives are returned as their CLR values.
        return value.ToObject();
    }
}
