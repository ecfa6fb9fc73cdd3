/*
 * Draws a line chart with several series in a UI area. Each Setup call takes one list of values
 * per series and reuses or creates one GraphPlotter child per series. All values are fitted into
 * one shared y range with rounded bounds, and every point is scaled to 0..1 on both axes before it
 * is handed to its plotter. Setup then writes five y-axis labels and one x-axis label slot per
 * interval into the two number lists. SetVisible later finds the same plotter children by index,
 * so the order of series in Setup decides which index hides which line.
 */
#pragma warning disable CS0649
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Graph : MonoBehaviour
{
    /// <summary>
    /// Number of y-axis labels, and also the divisor that splits the y range into equal steps.
    /// </summary>
    private const int VerticalNumberCount = 5;
    /// <summary>
    /// The x label spacing keeps doubling until at most this many intervals remain per label.
    /// </summary>
    private const int HorizontalNumberCount = 10;

    [SerializeField] private RectTransform uiItemVerticalNumberPrototype;
    [SerializeField] private RectTransform uiItemHorizontalNumberPrototype;
    [SerializeField] private GraphPlotter uiGraphPlotterPrototype;

    [SerializeField] private RectTransform uiVerticalNumberList;
    [SerializeField] private RectTransform uiHorizontalNumberList;
    [SerializeField] private RectTransform uiGraphArea;

    /// <summary>
    /// Each array element is one series, and an empty array leaves the graph unchanged. The x scale
    /// comes only from the first series' count. This long overload also calls UpdateVisibility on
    /// each plotter after regenerating it.
    /// </summary>
    public void Setup(IReadOnlyList<long>[] values)
    {
        if (values.Length == 0)
            return;

        // Grow, then shrink, the plotter pool so that child i serves series i. Surplus children
        // are destroyed from the end, so lower indices keep their plotters.
        for (int i = uiGraphArea.childCount; i < values.Length; i++)
        {
            Instantiate(uiGraphPlotterPrototype, uiGraphArea);
        }
        for (int i = uiGraphArea.childCount - 1; i >= values.Length; i--)
        {
            Destroy(uiGraphArea.GetChild(i).gameObject);
        }

        // Number of x intervals, at least 1 so a one-point series does not divide by zero; 11
        // points give 10.
        long xCount = Mathf.Max(1, values[0].Count - 1);

        // Both bounds start at 0, so zero stays inside the range even when every value is positive
        // or every value is negative.
        long min = 0, max = 0;
        for (int i = 0; i < values.Length; i++)
        {
            for (int j = 0; j < values[i].Count; j++)
            {
                if (values[i][j] < min)
                    min = values[i][j];
                if (values[i][j] > max)
                    max = values[i][j];
            }
        }

        long yRange = max-min;
        // A flat or tiny range is widened to five units so each step is at least 1. All zeros
        // become 0..5, labelled 1 to 5.
        if (yRange < VerticalNumberCount)
        {
            yRange = VerticalNumberCount;
            max = min + yRange;
        }

        // Largest power of ten not above the range, for example 100 for a range of 237. The bounds
        // are rounded to this unit.
        int val = (int)Mathf.Pow(10, Mathf.FloorToInt(Mathf.Log(yRange, 10)));
        if (val == 0)
            val = 1;

        // Calculate Multiple
        if (min >= 0)
            min = (min / val) * val;
        else
            min = -(((-min + val - 1) / val) * val);

        // With min already rounded outward, max is rounded up to the unit, so 0..237 becomes
        // 0..300 and -37..50 becomes -40..50.
        max = ((max + val - 1) / val) * val;
        yRange = max - min;

        // Ceiling division into five steps, then range and max are rebuilt from the step so the
        // labels land on the top edge. 0..300 gives step 60; -40..50 gives step 18 and keeps a
        // range of 90.
        long step = (yRange + (VerticalNumberCount - 1)) / VerticalNumberCount;
        yRange = step * VerticalNumberCount;
        max = min + yRange;

        for (int i = 0; i < values.Length; i++)
        {
            List<Vector2> points = new List<Vector2>();

            // x is the index over the interval count and y is the offset from min over the range,
            // so a value of 237 on 0..300 sits at 0.79.
            for (int j = 0; j < values[i].Count; j++)
                points.Add(new Vector2((float)j / xCount, (values[i][j] - min) / (float)yRange));

            GraphPlotter graphPlotter = uiGraphArea.GetChild(i).GetComponent<GraphPlotter>();
            graphPlotter.Points = points.ToArray();
            graphPlotter.Color = PlayerColors.GetColor(i);
            graphPlotter.Regenerate();

            graphPlotter.UpdateVisibility();
        }

        // Labels start one step above min, so min itself is never printed. Child 4 gets min+step
        // and child 0 gets max; for 0..300 the children read 300, 240, 180, 120, 60.
        long number = step + min;
        for (int i = uiVerticalNumberList.childCount; i < VerticalNumberCount; i++)
        {
            Instantiate(uiItemVerticalNumberPrototype, uiVerticalNumberList);
        }
        for (int i = VerticalNumberCount - 1; i >= 0; i--)
        {
            uiVerticalNumberList.GetChild(i).GetComponentInChildren<Text>().text = number.ToString();

            number += step;
        }


        // With 30 intervals: 30 becomes 15 then 7, giving a spacing of 4.
        int hstep = 1;
        int hxCount = (int)xCount;
        while (hxCount > HorizontalNumberCount)
        {
            hxCount /= 2;
            hstep *= 2;
        }

        // Offset that puts a label on the last index. With 30 intervals and spacing 4 it is 2, so
        // the labels read 2, 6, ... 30.
        int hvalue = (int)xCount % hstep;

        // Existing label children are relabelled first, then new ones are created up to xCount.
        // Label k marks the end of interval k, counting from 1.
        for (int i = 0; i < uiHorizontalNumberList.childCount; i++)
        {
            int k = i + 1;

            uiHorizontalNumberList.GetChild(i).GetComponentInChildren<Text>().text = (k % hstep) == hvalue ? k.ToString() : "";
        }

        for (int i = uiHorizontalNumberList.childCount; i < xCount; i++)
        {
            RectTransform rt = Instantiate(uiItemHorizontalNumberPrototype, uiHorizontalNumberList);

            int k = i + 1;
            rt.GetComponentInChildren<Text>().text = (k % hstep) == hvalue ? k.ToString() : "";
        }
    }

    /// <summary>
    /// Same scaling and labelling as the long overload, for int data. This overload does not call
    /// UpdateVisibility after Regenerate.
    /// </summary>
    public void Setup(IReadOnlyList<int>[] values)
    {
        if (values.Length == 0)
            return;

        for (int i = uiGraphArea.childCount; i < values.Length; i++)
        {
            Instantiate(uiGraphPlotterPrototype, uiGraphArea);
        }
        for (int i = uiGraphArea.childCount - 1; i >= values.Length; i--)
        {
            Destroy(uiGraphArea.GetChild(i).gameObject);
        }

        long xCount = Mathf.Max(1, values[0].Count - 1);

        long min = 0, max = 0;
        for (int i = 0; i < values.Length; i++)
        {
            for (int j = 0; j < values[i].Count; j++)
            {
                if (values[i][j] < min)
                    min = values[i][j];
                if (values[i][j] > max)
                    max = values[i][j];
            }
        }

        long yRange = max-min;
        if (yRange < VerticalNumberCount)
        {
            yRange = VerticalNumberCount;
            max = min + yRange;
        }

        int val = (int)Mathf.Pow(10, Mathf.FloorToInt(Mathf.Log(yRange, 10)));
        if (val == 0)
            val = 1;

        // Calculate Multiple
        if (min >= 0)
            min = (min / val) * val;
        else
            min = -(((-min + val - 1) / val) * val);

        max = ((max + val - 1) / val) * val;
        yRange = max - min;

        long step = (yRange + (VerticalNumberCount - 1)) / VerticalNumberCount;
        yRange = step * VerticalNumberCount;
        max = min + yRange;

        for (int i = 0; i < values.Length; i++)
        {
            List<Vector2> points = new List<Vector2>();

            for (int j = 0; j < values[i].Count; j++)
                points.Add(new Vector2((float)j / xCount, (values[i][j] - min) / (float)yRange));

            GraphPlotter graphPlotter = uiGraphArea.GetChild(i).GetComponent<GraphPlotter>();
            graphPlotter.Points = points.ToArray();
            graphPlotter.Color = PlayerColors.GetColor(i);
            graphPlotter.Regenerate();
        }

        long number = step + min;
        for (int i = uiVerticalNumberList.childCount; i < VerticalNumberCount; i++)
        {
            Instantiate(uiItemVerticalNumberPrototype, uiVerticalNumberList);
        }
        for (int i = VerticalNumberCount - 1; i >= 0; i--)
        {
            uiVerticalNumberList.GetChild(i).GetComponentInChildren<Text>().text = number.ToString();

            number += step;
        }


        int hstep = 1;
        int hxCount = (int)xCount;
        while (hxCount > HorizontalNumberCount)
        {
            hxCount /= 2;
            hstep *= 2;
        }

        int hvalue = (int)xCount % hstep;

        for (int i = 0; i < uiHorizontalNumberList.childCount; i++)
        {
            int k = i + 1;

            uiHorizontalNumberList.GetChild(i).GetComponentInChildren<Text>().text = (k % hstep) == hvalue ? k.ToString() : "";
        }

        for (int i = uiHorizontalNumberList.childCount; i < xCount; i++)
        {
            RectTransform rt = Instantiate(uiItemHorizontalNumberPrototype, uiHorizontalNumberList);

            int k = i + 1;
            rt.GetComponentInChildren<Text>().text = (k % hstep) == hvalue ? k.ToString() : "";
        }
    }

    /// <summary>
    /// playerIndex is a child index, meaning the position of the series in the last Setup call.
    /// </summary>
    internal void SetVisible(int playerIndex, bool b)
    {
        uiGraphArea.GetChild(playerIndex).GetComponent<GraphPlotter>().SetVisible(b);
    }
}
