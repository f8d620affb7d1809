/*
 * Class-only attribute that carries one description string, set once by its constructor and
 * readable through Description.
 */
using System;

namespace SimulationProjectFormat
{
  [AttributeUsage( AttributeTargets.Class )]
  internal class PartNameAttribute : Attribute
  {
    public PartNameAttribute( string description )
    {
      Description = description;
    }

    protected string _Description;
    public string Description
    {
      get { return _Description; }
      private set { _Description = value; }
    }
  }
}
