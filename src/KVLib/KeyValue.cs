/*
 * Represents one node of a parsed key-value tree: a node with a key and no value acts as a section
 * holding Children, a node with a key and a value is a leaf, and a node with only Comment is a
 * comment line. Parent links point upward so Depth can be counted, and the flag properties let
 * writers classify each node without type checks.
 */
using System;
using System.Collections.Generic;

namespace KVLib
{
	public class KeyValue
	{
		public KeyValue()
		{

		}

		
		public KeyValue(String _Key, String _Value)
		{
			this.Key = _Key;
			this.Value = _Value;
		}
		public KeyValue(String _Key, String _Value,KeyValue _Parent)
		{
			this.Key = _Key;
			this.Value = _Value;
			this.Parent = _Parent;
		}
		public KeyValue(String _Key, String _Value,String _Comment)
		{
			this.Key = _Key;
			this.Value = _Value;
			this.Comment = _Comment;
		}
		public KeyValue(String _Key, String _Value, String _Comment,KeyValue _Parent)
		{
			this.Key = _Key;
			this.Value = _Value;
			this.Comment = _Comment;
			this.Parent = _Parent;
		}
		
		public KeyValue(String _Key)
		{
			this.Key = _Key;
		}
		
		public String Key;
		public String Value;
		public String Comment;
		public KeyValue Parent;
		public List<KeyValue> Children = new List<KeyValue>();
		public Boolean IsSection
		{
			get
			{
				return Value == null && Key != null;
			}
		}
		public Boolean HasChildren
		{
			get
			{
				return Children.Count > 0;
			}
		}
		public Boolean IsComment
		{
			get
			{
				return Key == null && Value == null && Comment != null;
			}
		}
		public Boolean HasComment
		{
			get
			{
				return Comment != null;
			}
		}
		
		public Boolean IsEmpty
		{
			get
			{
				return Key == null && Value == null && Comment == null;
			}
		}
		
		/// <summary>
		/// Counts parent links up to the root, so a root is 0 and a direct child of the root is 1.
		/// </summary>
		public int Depth
		{
			get
			{
				int depth = 0;
				KeyValue kv = this;
				while (kv.Parent != null)
				{
					depth++;
					kv = kv.Parent;
				}
				return depth;
			}
		}
	}
}
