/*
 * Abstract CommandBase subclass that adds nothing; its protected constructor passes state and name
 * to the base.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using App.Chat;
using UnityEngine;

namespace App.States
{
    public abstract class StateBase : CommandBase
    {
        protected StateBase(State state, string name) : base(state, name)
        {
        }
    }
}
