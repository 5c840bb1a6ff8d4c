using System;
using System.Xml.Linq;

namespace Shine.Zuoche.Phone.Common
{
	/// <summary>
	/// xml数据包协议
	/// </summary>
	public class XmlProtocol
	{
		/// <summary>
		/// 请求类型
		/// </summary>
		string name;

		/// <summary>
		/// 协议版本号
		/// </summary>
		string version;

		/// <summary>
		/// 错误代码
		/// </summary>
		int code;

		/// <summary>
		/// 错误消息
		/// </summary>
		string message;

		/// <summary>
		/// 内容
		/// </summary>
		XElement contentElement;

		/// <summary>
		/// 初始化 XmlProtocol 类的新实例
		/// </summary>
		/// <param name="xmlString">xml协议字符串</param>
		public XmlProtocol(string xmlString)
		{
			// A null string is rejected here; malformed XML makes XElement.Parse throw instead.
			if (xmlString == null)
			{
				throw new ArgumentNullException();
			}

			// The root element needs "version" and "name" attributes and "code", "msg" and
			// "content" children, or a FormatException is thrown.
			var document = XElement.Parse(xmlString);
			this.version = this.GetAttribute(document, "version");
			this.name = this.GetAttribute(document, "name");
			// The explicit int conversion throws a FormatException when the code text is not an
			// integer.
			this.code = (int)this.GetElement(document, "code");
			this.message = (string)this.GetElement(document, "msg");
			this.contentElement = this.GetElement(document, "content");
		}

		/// <summary>
		/// 获取元素的属性
		/// </summary>
		/// <param name="name">属性名</param>
		/// <returns>属性值</returns>
		string GetAttribute(XElement element, string name)
		{
			var attr = element.Attribute(name);

			if (attr == null)
			{
				throw new FormatException("找不到属性 '" + name + "'");
			}

			return (string)attr;
		}

		/// <summary>
		/// 获取元素的子元素
		/// </summary>
		/// <param name="doc">doc</param>
		/// <param name="name">节点名称</param>
		/// <returns>元素值</returns>
		XElement GetElement(XElement doc, string name)
		{
			var element = doc.Element(name);

			if (element == null)
			{
				throw new FormatException("找不到元素 '" + name + "'");
			}

			return element;
		}

		/// <summary>
		/// 获取协议名称
		/// </summary>
		public string Name { get { return this.name; } }

		/// <summary>
		/// 获取协议版本号
		/// </summary>
		public string Version { get { return this.version; } }

		/// <summary>
		/// 获取错误代码
		/// </summary>
		public int Code { get { return this.code; } }

		/// <summary>
		/// 获取错误消息
		/// </summary>
		public string Message { get { return this.message; } }

		/// <summary>
		/// 获取内容元素
		/// </summary>
		public XElement ContentElement { get { return this.contentElement; } }
	}
}
