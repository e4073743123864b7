using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DorlaRixBackend.Portable;

namespace DorlaRix.Backend
{
	public class SoftwareJobComponent : ISoftwareJobComponent
	{
		private componentDto component;
		private IEnumerable<ISoftwareJobComponentVariable> variables;

		public SoftwareJobComponent(componentDto comp)
		{
			component = comp;
		}

		public string ComponentName
		{
			get
			{
				return component.name;
			}
		}

		public string Description
		{
			get
			{
				return component.description ?? string.Empty;
			}
		}

		public string Id
		{
			get
			{
				return component.uid;
			}
		}

		public byte[] Icon
		{
			get
			{
				return component.iconImage;
			}
		}

		public IEnumerable<ISoftwareJobComponentVariable> InputVariables
		{
			get
			{
				return component.inputVariables == null ? Enumerable.Empty<ISoftwareJobComponentVariable>() : (variables == null ? CreateVars() : variables);
			}
		}

		private IEnumerable<ISoftwareJobComponentVariable> CreateVars()
		{
			variables = component.inputVariables.Where(v => v.direction == false).Select(v => CreateValue(v)).ToList();
			return variables;
		}

		private ISoftwareJobComponentVariable CreateValue(componentVariableDto v)
		{
			switch (v.type)
			{
				case "boolean":
				{
					var dv = false;
					bool.TryParse(v.defaultVal, out dv);
					return new SoftwareJobComponentValue<bool> (v) {Value = dv};
				}
				case "timestamp":
				{
					var dv = DateTime.Now;
					DateTime.TryParse(v.defaultVal, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dv);
					return new SoftwareJobComponentValue<DateTime> (v) {Value = dv};
				}
				case "number":
				case "string":
				default:
				{
					return new SoftwareJobComponentValue<string> (v) {Value = v.defaultVal};
				}
			}
		}
	}

	public class SoftwareJobComponentValue<T> : SoftwareJobComponentVariable
	{
		public SoftwareJobComponentValue(componentVariableDto variable) : base(variable)
		{

		}

		public override string ToString()
		{
			return string.Format("[SoftwareJobComponentValue: Value={0}]", Value);
		}

		public T Value {get; set;}

		public override string NewValueAsString()
		{
			return   (Value == null) ? string.Empty : Value.ToString();
		}
	}

	public abstract class SoftwareJobComponentVariable : ISoftwareJobComponentVariable
	{
		private componentVariableDto variable;

		public SoftwareJobComponentVariable(componentVariableDto variable)
		{
			this.variable = variable;
		}

		public abstract string NewValueAsString();

		public string DefaultVal
		{
			get
			{
				return variable.defaultVal;
			}
		}

		public string Description
		{
			get
			{
				return variable.description;
			}
		}

		public bool Direction
		{
			get
			{
				return variable.direction;
			}
		}

		public string Name
		{
			get
			{
				return variable.name;
			}
		}

		public string Type
		{
			get
			{
				return variable.type;
			}
		}
	}
}
