// Subscribes this browser to Web Push through the service worker and registers the subscription.
async function subscribePush(vapidPublicKey) {
    const registration = await navigator.serviceWorker.register('/sw.js');
    const subscription = (await registration.pushManager.subscribe({
        userVisibleOnly: true,
        applicationServerKey: vapidPublicKey
    })).toJSON();
    const form = new FormData();
    form.append('PushEndPoint', subscription.endpoint);
    form.append('PushP256DH', subscription.keys.p256dh);
    form.append('PushAuth', subscription.keys.auth);
    await fetch('/Subscription/Register', { method: 'POST', body: form });
}
