/*
 * Event argument holding an abort flag that handlers can read and overwrite.
 */
using System;

public class AbortEventHandlerArgs
{
	private Boolean pAbort;
	
	public AbortEventHandlerArgs(Boolean abort)
	{
		this.pAbort = abort;	
	}
	public Boolean Abort
	{
		get {return this.pAbort;}
		set {this.pAbort = value;}
	}
}
