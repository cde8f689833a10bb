A single image
../../stubs/ads/ad1.png
https://apps.example.com/single