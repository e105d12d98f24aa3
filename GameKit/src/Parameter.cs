/*
 * Plain data holder for a stage number, set through the constructor or directly.
 */
using UnityEngine;

public class Parameter
{
	public int stage;
	
	public Parameter ()
	{

	}

	public Parameter (int stage)
	{
		this.stage = stage;
	}
}
