/*
 * Marks classes or properties with an optional init stage. InitStageArg reads an unset stage as 0,
 * because attribute named arguments cannot be nullable.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public class ManagerAttribute : Attribute
{
	public int? InitStage;
	public string CustomHookup;
	
	public int InitStageArg
	{
		get { return InitStage.GetValueOrDefault(); }
		set { InitStage = value; }
	}
}
