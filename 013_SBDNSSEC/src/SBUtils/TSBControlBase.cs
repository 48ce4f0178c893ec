/*
 * A Component subclass that stores one arbitrary object in Tag, untouched.
 */
using System;
using System.ComponentModel;

namespace SBUtils
{
	public class TSBControlBase: Component
	{
		
		private Object FTag;
		
		public Object Tag
		{
            get { return FTag; }
            set { FTag = value; }
		}

	}
}
