using UnityEngine;
using System;
using LanviMex.Utils;


	public class KeyboardUtil
	{
		/// <summary>
		/// Toggled in and out of _cursorText to blink a text cursor next to the typed text.
		/// </summary>
		public const string CURSOR_INDICATOR = "|";
		
		/// <summary>
		///     The smallest amount of time that will cause the cursor to blink. Default: 1.0
		/// </summary>
		private float CursorRate = 1.0f;
		
		/// <summary>
		///     Call back for providing the position of the keyboard
		/// </summary>
		private CallbackKeyboardPosition positionCallback;
		
		/// <summary>
		///     Call back when typing in the keyboard
		/// </summary>
		private CallbackUpdateKeyboard updateCallback;
		
		/// <summary>
		///     Call back for when the keyboard completes typing
		/// </summary>
		private CallbackCompleteKeyboard completeCallback;
		
		/// <summary>
		///     Callback for when keyboard is canceled
		/// </summary>
		private Callback cancelCallback;
		
		/// <summary>
		///     Timer keep track of keyboard blink rate
		/// </summary>
		private float _lastCursor;
		
		/// <summary>
		///     String that contains all characters to print on top of keyboard before doing so
		/// </summary>
		private string _cursorText;
		
		/// <summary>
		///     Maximum number of characters for the keyboard to hold
		/// </summary>
		private int _maxChars;
		
		/// <summary>
		///     Internal reference to native keyboard object
		/// </summary>
		private TouchScreenKeyboard _keyboard;
		
		/// <summary>
		///     Opens up the keyboard.
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="updateCallback">Update callback.</param>
		/// <param name="completeCallback">Complete callback.</param>
		/// <param name="positionCallback">Position callback.</param>
		/// <param name="cancelCallback">Cancel callback.</param>
		public void openKeyboard(string text, CallbackUpdateKeyboard updateCallback, CallbackCompleteKeyboard completeCallback, CallbackKeyboardPosition positionCallback, Callback cancelCallback, int maxChars = 0)
		{
			// Clear any existing keyboard
			cancelKeyboard();

			this.updateCallback = updateCallback;
			this.completeCallback = completeCallback;
			this.positionCallback = positionCallback;
			this.cancelCallback = cancelCallback;

			_maxChars = maxChars;

			_keyboard = TouchScreenKeyboard.Open(text);
			// positionCallback must not be null. It is called here and again on cancel.
			positionCallback(TouchScreenKeyboard.area);
		}
		
		/// <summary>
		///     Cancels the keyboard.
		/// </summary>
		public void cancelKeyboard()
		{
			if (_keyboard != null) {
				if (cancelCallback != null) {
					cancelCallback();
				}

				_keyboard = null;
				// An empty Rect tells the caller the keyboard area is gone. Completion does not
				// send this.
				positionCallback(new Rect());
			}
		}
		
		/// <summary>
		///     Completes the keyboard.
		/// </summary>
		public void completeKeyboard()
		{
			if (_keyboard != null) {
				if (completeCallback != null) {
					completeCallback(_keyboard.text);
				}

				_keyboard = null;
			}
		}
		
		/// <summary>
		///     This function needs to be called in a Unity MonoBehavior's update function
		///     It is responsible for watching the native keyboard and internal cursor
		///     And returning the proper results to the callbacks.
		/// </summary>
		public void Update()
		{
			if (_keyboard != null) {
				// Is it time to process a cursor switch?
				if (_lastCursor + CursorRate < Time.time) {
					// Set the last cursor time
					_lastCursor = Time.time; 

					// Change the cursor
					_cursorText = _cursorText == string.Empty ? KeyboardUtil.CURSOR_INDICATOR : string.Empty;
				}

				// Contine evaluating keyboard ... Whether it is active, or dismounted through complete or canceled
				if (_keyboard.active) {
					// Clean up the string if it exceeds the maximum length
					if (_maxChars != 0 && _keyboard.text.Length > _maxChars) {
						_keyboard.text = _keyboard.text.Substring(0, _maxChars);
					}
					
					// Is there an active update callback?
					if (updateCallback != null) {
						updateCallback(_keyboard.text, _cursorText);
					}
				} else if (_keyboard.done) {
					// Cancel and complete both clear _keyboard, so each finished keyboard reports
					// only once.
					if (_keyboard.wasCanceled) {
						cancelKeyboard();
					} else {
						completeKeyboard();
					}
				}
			}
		}
	}
