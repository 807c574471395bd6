using System;
using System.Linq;
using System.Reflection;
using LinqExpression = System.Linq.Expressions.Expression;

/// <summary>
/// Builds delegates for events known only by reflection.
/// </summary>
public static class Delegates
{
	/// <summary>
	/// A handler of the event's own delegate type that drops the event's arguments and calls
	/// _action.
	/// </summary>
	public static Delegate Make( EventInfo _event, Action _action )
	{
		Type handlerType = _event.EventHandlerType;
		var parameters = handlerType.GetMethod( "Invoke" ).GetParameters()
			.Select( p => LinqExpression.Parameter( p.ParameterType, p.Name ) )
			.ToArray();
		var call = LinqExpression.Invoke( LinqExpression.Constant( _action ) );
		return LinqExpression.Lambda( handlerType, call, parameters ).Compile();
	}
}
