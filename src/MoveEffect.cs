/*
 * Moves the local position in a straight line from m_VFrom to m_VTo over m_fMoveTime seconds after
 * Start, then snaps to the end point and disables itself; a time of zero or less disables it at
 * once.
 */
using UnityEngine;

class MoveEffect : MonoBehaviour
{
	public Vector3 m_VFrom;
	public Vector3 m_VTo;
	public float m_fMoveTime;
	private float m_fBeginTime;
	
	public void Start()
	{
		if (m_fMoveTime <= 0)
		{
			enabled = false;
			return;	
		}
		m_fBeginTime = Time.time;
	}
	
	void Update()
	{
		float fTime = Time.time - m_fBeginTime;
		if (fTime >= m_fMoveTime)
		{
			transform.localPosition = m_VTo;
			enabled = false;
		}
		else
		{
			transform.localPosition = new Vector3(
				m_VFrom.x + (m_VTo.x - m_VFrom.x) * fTime / m_fMoveTime,
				m_VFrom.y + (m_VTo.y - m_VFrom.y) * fTime / m_fMoveTime,
				m_VFrom.z + (m_VTo.z - m_VFrom.z) * fTime / m_fMoveTime
			);
		}
	}
}
