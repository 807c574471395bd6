/*
 * Shows transient text messages stacked under this object. Every new message is queued and starts
 * its own fade coroutine. The coroutine waits timeToFade, fades alpha over fadeTime, then dequeues
 * and destroys the message. At most MAX_MESSAGES stay on screen; the oldest is destroyed early
 * when the limit is exceeded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public class ScreenMessage : MonoBehaviour
    {
        public static ScreenMessage Instance { get; private set; }

        private Transform messagesContainer;
        public float timeToFade;
        public float fadeTime;

        [SerializeField]
        private Text messagePrefab;

        /// <summary>
        /// The queue holds messages in creation order, so the head is always the oldest still
        /// alive.
        /// </summary>
        private Queue<Text> onScreenMessagesQueue;

        private const int MAX_MESSAGES = 10;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                onScreenMessagesQueue = new Queue<Text>();
                messagesContainer = transform;
            }
        }

        public void ShowMessage(string message)
        {
            Text messageText = (Text)Instantiate(messagePrefab);
            onScreenMessagesQueue.Enqueue(messageText);
            messageText.transform.parent = messagesContainer;
            messageText.text = message;
            // Assigning transform.parent keeps the world transform, so the scale is reset to one
            // under the container.
            messageText.transform.localScale = Vector3.one;

            StartCoroutine(DelayMessageFade(messageText));

            // The eleventh message pushes out the oldest one immediately.
            if (onScreenMessagesQueue.Count > MAX_MESSAGES)
            {
                Text lastMessage = onScreenMessagesQueue.Dequeue();
                Destroy(lastMessage.gameObject);
            }
        }

        IEnumerator DelayMessageFade(Text messageObject)
        {
            yield return new WaitForSeconds(timeToFade);
            // A message destroyed early by the cap compares equal to null here, so it is neither
            // faded nor dequeued again.
            if (messageObject != null)
                messageObject.CrossFadeAlpha(0.0f, fadeTime, true);

            yield return new WaitForSeconds(fadeTime);

            if (messageObject != null)
            {
                // This removes the head rather than this specific message. Because every message
                // uses the same delays, messages expire in the order they were queued.
                onScreenMessagesQueue.Dequeue();
                Destroy(messageObject.gameObject);
            }

        }
    }
}
