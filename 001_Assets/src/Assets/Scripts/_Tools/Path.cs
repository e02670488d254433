/*
 * Treats the children of PointsGameObject as ordered points and builds a segment between each pair
 * of neighbours. It sums the segment lengths and fills a Vector3Animation with one key per point,
 * timed by the fraction of total length reached there. Update can re-read the points every frame;
 * whenever the public position (clamped to 0..1) changes, it samples the animation and moves
 * positionObject there. In editor mode OnGUI draws the polyline and labels the total and
 * per-segment lengths. Setting a segment's From or To makes the path recompute key distances and
 * times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using PxAnim;

public class Path : MonoBehaviour {

    public class PathSegment
    {
        internal Path path;
        internal int fromPointIndex;
        internal int toPointIndex;

        internal Vector3 from = new Vector3();
        internal Vector3 to = new Vector3();
        
        public float distance;

        internal void UpdateDistance()
        {
            distance = Vector3.Distance(from, to);
        }

        /// <summary>
        /// Any endpoint change through From or To updates this segment's length, then has the
        /// owning path recompute every key distance and key time.
        /// </summary>
        internal void PositionsChanged()
        {
            UpdateDistance();
            path.PointsChanged();
        }

        public Vector3 From
        {
            get { return from; }
            set
            {
                from = value;
                PositionsChanged();
            }
        }
        public Vector3 To
        {
            get { return to; }
            set
            {
                to = value;
                PositionsChanged();
            }

        }
    }

    /// <summary>
    /// Static, so one switch covers every Path: point markers, labels, the line renderer and
    /// per-frame re-reading of points.
    /// </summary>
    public static bool EditorEnabled = true;

    public GameObject PointsGameObject;

    List<PathSegment> pathSegs = new List<PathSegment>();

    LineRenderer lineRend;

    float totalDistance = 0.0f;

    public GameObject positionObject;
    public float position;
    float curPosition = 0.0f;
    public GUIStyle labelStyle = new GUIStyle();

    PxAnim.Vector3Animation anim = new Vector3Animation();

    internal Vector3 curVec = new Vector3();

    /// <summary>
    /// Each key's time is the distance summed over the keys before it, divided by totalDistance;
    /// with key distances 2 and 3 and a total of 5, the times become 0 and 0.4.
    /// </summary>
    void UpdateKeyTimes()
    {
        if (anim.Keys.Count < 2)
        {
            return;
        }


        float segTime = 0.0f;

        float distSum = 0.0f;

        for (int i = 0; i < anim.Keys.Count; i++)
        {
            var key = anim.Keys[i];

            segTime = distSum / totalDistance;
            key.pTime = segTime;

            distSum = distSum + key.Distance;

        }

        anim.UpdateKeys();
    }

    internal void PointsChanged()
    {
        totalDistance = 0.0f;

        foreach (PxAnim.Vector3Key curKey in anim.Keys)
        {
            curKey.UpdateDistance();

            totalDistance += curKey.Distance;
        }

        UpdateKeyTimes();
    }

    /// <summary>
    /// Needs at least two children of PointsGameObject, since child 0 and the last segment are read
    /// unconditionally; child order is path order.
    /// </summary>
    void GetPoints()
    {
        int numPoints = PointsGameObject.transform.childCount;
        bool recalc = false;
        // A count mismatch discards all segments and rebuilds them; otherwise the existing
        // segments are updated in place.
        if (pathSegs.Count != numPoints)
        {
            recalc = true;
            pathSegs.Clear();
        }

        Transform lastTrans = PointsGameObject.transform.GetChild(0);



        for (int i = 1; i < numPoints; i++)
        {
            if (recalc)
            {
                Transform curTrans = PointsGameObject.transform.GetChild(i);


                // Outside editor mode the point markers are hidden once their positions are taken.
                if (!EditorEnabled)
                {
                    lastTrans.gameObject.SetActiveRecursively(false);
                    curTrans.gameObject.SetActiveRecursively(false);
                }
                PathSegment ps = new PathSegment();
                ps.path = this;
                ps.fromPointIndex = i;
                ps.toPointIndex = i + 1;
                // -1 marks the last segment, which has no following point.
                if (ps.toPointIndex == numPoints)
                {
                    ps.toPointIndex = -1;
                }

                ps.from = lastTrans.position;
                ps.to = curTrans.position;

                ps.UpdateDistance();

                lastTrans = curTrans;

                pathSegs.Add(ps);

            }
            else
            {
                PathSegment ps = pathSegs[i];
                ps.from = lastTrans.position;

                if (ps.toPointIndex == -1)
                {
                    ps.to = ps.from;
                }
                else
                {
                    ps.to = pathSegs[ps.toPointIndex].from;
                }

                ps.UpdateDistance();


            }
        }

        totalDistance = 0.0f;

        foreach (PathSegment ps in pathSegs)
        {
            totalDistance += ps.distance;
        }


        // Keys are rebuilt on each call: one at each segment start, plus one at the final end
        // point with time 1 when the length is positive. Segments of 2 and 3 give keys at 0, 0.4
        // and 1.
        anim.Keys.Clear();
        // Do Keys
        float keyTime = 0.0f;
        float distSum = 0.0f;
        foreach (PathSegment ps in pathSegs)
        {
            float pd = ps.distance;

            keyTime = distSum / totalDistance;
            anim.Keys.Add( new Vector3Key( ps.from, keyTime ) );
            distSum += pd;
        }

        keyTime = distSum / totalDistance;

        anim.Keys.Add(new Vector3Key((pathSegs[pathSegs.Count - 1].to), keyTime));
    }

    void OnGUI()
    {
        if (!EditorEnabled) return;

        string s = "Dist: " + totalDistance.ToString("n2");

        labelStyle.alignment = TextAnchor.UpperLeft;
        
        GUI.Label(new Rect(5.0f, 5.0f, 100.0f, 50.0f), s, labelStyle);

        labelStyle.alignment = TextAnchor.MiddleCenter;

        // One vertex per segment start, plus the final end point.
        lineRend.SetVertexCount(pathSegs.Count + 1);

        int j = 0;
        foreach (PathSegment ps in pathSegs)
        {
            lineRend.SetPosition(j, ps.from);
            // Each length label is a 50 by 20 box centred on the segment midpoint; y is flipped
            // because screen points count from the bottom and GUI rects from the top.
            Vector3 mVec = ps.from + ((ps.to - ps.from) * 0.5f);

            Vector3 svec = Camera.mainCamera.WorldToScreenPoint(mVec);

            Rect r = new Rect(svec.x - 25.0f, svec.y - 10.0f, 50.0f, 20.0f);

            r.y = Screen.height - r.y;

            string st = ps.distance.ToString("n2");
            GUI.Label(r, st, labelStyle);

            j++;
        }

        lineRend.SetPosition(j, pathSegs[pathSegs.Count - 1].to);
    }

    // Use this for initialization
    void Start()
    {
        if (EditorEnabled)
        {
            // In editor mode a line renderer is reused, or added with a thin width and the line
            // material; otherwise any existing one is destroyed.
            lineRend = gameObject.GetComponent<LineRenderer>();
            if (lineRend == null)
            {
                lineRend = gameObject.AddComponent<LineRenderer>();
                lineRend.SetWidth(0.05f, 0.05f);
                Material mat = Resources.Load("Materials/Misc/Line", typeof(Material)) as Material;
                lineRend.material = mat;
            }
        }
        else
        {
            lineRend = gameObject.GetComponent<LineRenderer>();
            if (lineRend != null)
            {
                DestroyObject(lineRend);
                lineRend = null;
            }
        }

        // Falls back to a child named _Position when none is assigned.
        if (positionObject == null)
        {
            Transform tp = gameObject.transform.FindChild("_Position");
            if (tp != null)
            {
                positionObject = tp.gameObject;
            }
        }

        if (!EditorEnabled)
        {
            positionObject.gameObject.SetActiveRecursively(false);
        }

        // Points are read once here so the animation has keys even when Update stops re-reading
        // them.
        GetPoints();
    }


    // Update is called once per frame
    void Update()
    {
        if (EditorEnabled)
        {
            GetPoints();
        }

        // Only a changed position is applied, clamped first, so 1.3 becomes 1 and the marker sits
        // at the path end.
        if (position != curPosition)
        {
            if (position < 0.0f)
            {
                position = 0.0f;
            }

            if (position > 1.0f)
            {
                position = 1.0f;
            }

            curPosition = position;
            curVec = anim.GetValueAtTime(curPosition);
            positionObject.transform.position = curVec;
        }
    }

    /// <summary>
    /// Samples the animation without the clamping Update applies.
    /// </summary>
    public Vector3 GetValueAtPos(float pos)
    {
        return anim.GetValueAtTime(pos);
    }
}
