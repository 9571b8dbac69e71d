/*
 * Every frame, in both edit and play mode, draws a debug line from this map node to each non-null
 * child. Each line starts half a unit below the parent and ends half a unit above the child. A
 * node that lists itself as a child logs a warning and gets an extra short vertical line.
 */
using UnityEngine;
using Worldmap;

[ExecuteAlways]
public class MapNodeDebugRenderer : MonoBehaviour
{
	private MapNode _myNode;
	private Vector3 _lineOffset = Vector3.up * 0.5f;

	void Start()
	{
		_myNode = GetComponent<MapNode>();
	}

	// Update is called once per frame
	void Update()
	{
		foreach (var child in _myNode.ChildNodes)
		{
			if (child != null)
			{
				Debug.DrawLine(transform.position - _lineOffset, child.transform.position + _lineOffset);

				if (_myNode == child)
				{
					Debug.LogWarning("Parent node has itself as child!!");
					Debug.DrawLine(transform.position, transform.position + new Vector3(0,1f));
				}
			}
		}
	}
}
