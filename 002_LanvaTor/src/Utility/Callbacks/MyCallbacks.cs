/*
 * Delegate types for callbacks that take nothing, an int, or one or two generic values, optionally
 * returning bool or object, plus one that takes a pb_Transform.
 */
using LanvaTor.Client.Builder;
using LanvaTor.Entities;
using LanvaTor.Required;
using UnityEngine;

namespace LanvaTor.Utility.Callbacks
{
	public delegate void MyCallBackInt(int i);
	public delegate bool MyCallBackIntReturnBool(int i);
	public delegate object MyCallBackIntReturnObject(int i);
	
	public delegate void MyCallback();
	public delegate bool MyCallbackReturnBool();
	public delegate object MyCallbackReturnObject();
	public delegate void MyCallback<T>(T v);
	public delegate void MyCallback<T, S>(T v0, S v1);
	
	public delegate void MyCallbackTransform(pb_Transform t);
}
