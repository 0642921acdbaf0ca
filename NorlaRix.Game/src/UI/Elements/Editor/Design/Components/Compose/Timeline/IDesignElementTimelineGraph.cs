/*
 * A timeline graph over design keyframes between a start and an end time. UpdatePath takes the
 * maximum value first and the minimum second, and ClearPath removes the drawn path.
 */
using System.Collections.Generic;
using NorlaRix.Game.Models.Design;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Timeline;

internal interface IDesignElementTimelineGraph
{
    List<DesignKeyframe> Keyframes { get; set; }
    
    float StartTime { get; set; }
    float EndTime { get; set; }

    void UpdatePath(double maxValue, double minValue);
    void ClearPath();
}
