/*
 * Contract for objects exposing a settable flag saying whether they explode.
 */
using System;

public interface IHaveExplosion
{
	Boolean HasExplosion {get; set;}
}
