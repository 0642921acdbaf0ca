/*
 * Builds Jint engines for design scripts, along with the matching TypeScript declarations for the
 * editor. PrepareEngine exposes the designable element classes, the keyframe model, enums and
 * utility types as JavaScript constructors, and binds the receiver as the global Game. It then
 * runs generated JavaScript that adds one keyframe-recording method per transformation type to
 * each element prototype. PrepareTypeDefinitions describes that same set of types and added
 * methods through TypeScriptDefinitionGenerator.
 */
using Jint;
using System.Threading;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Models.Design.Elements;
using osu.Framework.Graphics;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Script;
using NorlaRix.Game.Enums.Design;
using Jint.Runtime.Interop;

namespace NorlaRix.Game.Utils.DesignScripting;

public static class DesignScriptEngineFactory
{
    public static Engine PrepareEngine(JintReceiver receiver, CancellationToken token = default)
    {
        Engine engine = new(options =>
        {
            // Passing the token lets a caller cancel a script that is still running.
            options.CancellationToken(token);
        });

        // Utility
        engine.SetValue("Colour4", TypeReference.CreateTypeReference(engine, typeof(Colour4)));
        engine.SetValue("Vector2", TypeReference.CreateTypeReference(engine, typeof(osuTK.Vector2)));
        engine.SetValue("DesignableElementType", TypeReference.CreateTypeReference(engine, typeof(DesignableElementType)));
        engine.SetValue("DesignableTransformationType", TypeReference.CreateTypeReference(engine, typeof(DesignableTransformationType)));
        engine.SetValue("Easing", TypeReference.CreateTypeReference(engine, typeof(Easing)));

        // Models
        engine.SetValue("DesignKeyframe", TypeReference.CreateTypeReference(engine, typeof(DesignKeyframe)));

        // Items
        engine.SetValue("DesignableBox", TypeReference.CreateTypeReference(engine, typeof(DesignableBox)));
        engine.SetValue("DesignableSprite", TypeReference.CreateTypeReference(engine, typeof(DesignableSprite)));
        engine.SetValue("DesignableText", TypeReference.CreateTypeReference(engine, typeof(DesignableText)));
        engine.SetValue("DesignableContainer", TypeReference.CreateTypeReference(engine, typeof(DesignableContainer)));

        // Singleton
        engine.SetValue("Game", receiver);

        // Must follow the SetValue calls, because the injected script looks up the element
        // prototypes, DesignKeyframe, DesignableTransformationType and Easing by these global
        // names.
        InjectTransformationMethods(engine);

        return engine;
    }

    public static string PrepareTypeDefinitions()
    {
        // The value type is Colour4 for the Colour, BorderColour and ShadowColour transformations
        // and number for every other one, so Colour yields "Colour(value: Colour4, time?: number,
        // easing?: Easing): void".
        var methods = Enum.GetNames(typeof(DesignableTransformationType)).Select(name => new
        {
            name,
            colour = name is "Colour" or "BorderColour" or "ShadowColour"
        })
        .Select(a => $"{a.name}(value: {(a.colour ? "Colour4" : "number")}, time?: number, easing?: Easing): void")
        .ToArray();

        // The same signature list is attached to all four element types and emitted as interface
        // declarations, which TypeScript merges with the classes of the same name.
        var prototypeMethods = new List<Type>
        {
            typeof(DesignableBox),
            typeof(DesignableSprite),
            typeof(DesignableText),
            typeof(DesignableContainer),
        }.Select(type => (typeName: type.Name, methods: methods)).ToList();

        return TypeScriptDefinitionGenerator.Generate(new List<Type>
        {
            typeof(DesignableBox), typeof(DesignableSprite), typeof(DesignableText), typeof(DesignableContainer),
            typeof(DesignKeyframe),
            typeof(JintReceiver),
            typeof(BeatmapDesign),
            typeof(osuTK.Vector2), typeof(Colour4),
            typeof(DesignableElementType),
            typeof(DesignableTransformationType),
            typeof(Easing),
        }, prototypeMethods);
    }

    private static void InjectTransformationMethods(Engine engine)
    {
        var methodsScript = new System.Text.StringBuilder();

        foreach (var name in Enum.GetNames(typeof(DesignableTransformationType)))
        {
            // The $$ raw string needs {{ }} for interpolation, so single braces stay literal
            // JavaScript. For example, box.Colour(c, 500) pushes new
            // DesignKeyframe(DesignableTransformationType.Colour, 500, c, Easing.None), with time
            // passed before value.
            methodsScript.AppendLine($$"""

        DesignableBox.prototype.{{name}} =
        DesignableSprite.prototype.{{name}} =
        DesignableText.prototype.{{name}} =
        DesignableContainer.prototype.{{name}} = function(value, time = 0, easing = Easing.None) {
            this.Keyframes.push(new DesignKeyframe(DesignableTransformationType.{{name}},time, value, easing));
        };
""");
        }

        engine.Execute(methodsScript.ToString());
    }
}
