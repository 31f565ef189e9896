// Service worker: shows a pushed notification (Title, Message) and opens its Url on click.
self.addEventListener('push', event => {
    const data = event.data.json();
    event.waitUntil(self.registration.showNotification(data.Title, { body: data.Message, data: data.Url }));
});

self.addEventListener('notificationclick', event => {
    event.notification.close();
    event.waitUntil(clients.openWindow(event.notification.data));
});
