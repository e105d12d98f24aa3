/*
 * Counter object handed to controllers as the switch parameter.
 */
using UnityEngine;

public class TestParam {
	public int countupNum ;
	
	public TestParam(){
		
	}
	
	public void countup(){
		countupNum++;
	}
}
